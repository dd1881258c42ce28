/*
 * Holds one warning: a type and an optional message. A blank message falls back to the type's text
 * from WarningTypeData, and FullMessage puts the bracketed type code in front.
 */
using System;

namespace Melnoro.Model.Services.WarningManager
{
    public class WarningItem
    {
        private readonly string _message;
        private readonly WarningType _type;

        public WarningItem(WarningType type, string message)
        {
            _type = type;
            _message = message;
        }

        public WarningItem(WarningType type)
        {
            _type = type;
            _message = string.Empty;
        }

        public WarningType Type => _type;

        public string Message
        {
            get
            {
                // A null or whitespace-only message counts as missing.
                if (!string.IsNullOrWhiteSpace(_message))
                {
                    return _message;
                }

                return WarningTypeData.GetDescription(_type);
            }
        }

        public string FullMessage => "[" + WarningTypeData.GetCode(Type) + "] " + Message;
    }
}
