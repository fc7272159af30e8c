/*
 * Carries the result a view model wants when it asks its dialog to close; null means close without
 * setting a result.
 */
using System;

namespace Installer.Services.CustomDialogService
{
    public class CustomDialogClosedEventArgs : EventArgs
    {
        public CustomDialogClosedEventArgs(bool? dialogResult)
        {
            DialogResult = dialogResult;
        }

        public bool? DialogResult { get; }
    }
}
