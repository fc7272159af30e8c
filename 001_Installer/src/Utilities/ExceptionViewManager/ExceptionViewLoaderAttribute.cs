using Installer.Core.Models.Enums;
using System;

namespace Installer.Utilities.ExceptionViewManager;

/// <summary>
/// Represent an attribute which indicates type of exception.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ExceptionViewLoaderAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ExceptionViewLoaderAttribute"/> class.
    /// </summary>
    /// <param name="handledExceptionType">The type of handled exception.</param>
    public ExceptionViewLoaderAttribute(HandledExceptionType handledExceptionType)
    {
        // Only one loader per type is picked up by the loading manager; with duplicates, the first
        // one found by reflection wins.
        HandledExceptionType = handledExceptionType;
    }

    /// <summary>
    /// The type of handled exception.
    /// </summary>
    public HandledExceptionType HandledExceptionType { get; }
}
