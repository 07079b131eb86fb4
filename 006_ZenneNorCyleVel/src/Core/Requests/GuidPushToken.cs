/*
 * Gives each instance a fresh GUID string as its push token, fixed for the instance's lifetime.
 */
using System;

namespace ZenneNor.CyleVel.Core.Requests
{
    internal class GuidPushToken : IPushToken 
    {
        private readonly string guid;

        public GuidPushToken() 
        {
            guid = Guid.NewGuid().ToString();
        }

        public string PushToken => guid;
    }
}
