/*
 * Carries an optional header and description for a startup error that was handled.
 */
using System;

namespace Installer.Models
{
    public class HandledStartupErrorModel
    {
        public String? Header { get; set; }
        public String? Description { get; set; }
    }
}
