namespace Installer.Core.Models.Logging {
    /// <summary>
    /// Message which will be logged in LogWindow about installation details.
    /// </summary>
    public class LoggerMessage {
        /// <summary>
        /// A message without an explicit type is treated as Info.
        /// </summary>
        public LoggerMessage(string message, MessageType type = MessageType.Info) {
            Message = message;
            Type = type;
        }

        public string Message { get; }

        public MessageType Type { get; }

        /// <summary>
        /// Type of message which will be displayed in LogWindow.
        /// </summary>
        public enum MessageType {
            /// <summary>
            /// Info is the default value of this enum, so new members must be added after it to
            /// keep that default.
            /// </summary>
            Info,
            Error,
        }
    }
}
