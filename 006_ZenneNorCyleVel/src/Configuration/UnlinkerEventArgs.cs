/*
 * Event data for one unlink outcome. Each constructor sets either Mapping or Account and leaves
 * the other null. Both constructors store an Updated or Error kind and a message in private
 * fields.
 */
using ZenneNor.CyleVel.Core.FileSystem;
using System;

namespace ZenneNor.CyleVel.Configuration
{
    public class UnlinkerEventArgs : EventArgs
    {
        public FolderMapping Mapping { get; private set; }
        public Account Account { get; private set; }
        public enum EventType
        {
            Updated,
            Error
        }

        EventType mType;
        String mMessage;

        public UnlinkerEventArgs(FolderMapping mapping, EventType type, String message)
        {
            Mapping = mapping;
            mType = type;
            mMessage = message;
        }

        public UnlinkerEventArgs(Account account, EventType type, String message)
        {
            Account = account;
            mType = type;
            mMessage = message;
        }
    }
}
