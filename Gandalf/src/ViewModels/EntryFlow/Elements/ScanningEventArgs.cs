/*
 * Event data for a scanning message: a StringsIds text and a MessageEventType. Both are set once
 * in the constructor and exposed as public readonly fields.
 */
using System;
using Gandalf.Classes;

namespace Gandalf.ViewModels.EntryFlow.Elements
{
    public class ScanningEventArgs : EventArgs
    {
        public readonly StringsIds StringsIds;
        public readonly MessageEventType MessageEventType;

        public ScanningEventArgs(StringsIds stringsIds, MessageEventType messageEventType)
        {
            StringsIds = stringsIds;
            MessageEventType = messageEventType;
        }
    }
}
