/*
 * Builds a synchronization error stamped with the local current time, with the creator defaulting
 * to "client"; the error is only constructed here, not stored.
 */
using System;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public static class CyleVelSynchronizationErrorFactory
    {
        public static CyleVelSynchronizationError Create(string message, string directory, string filename, string createdBy = "client")
        {
            return new CyleVelSynchronizationError
            {
                CreatedBy = createdBy,
                CreatedOn = DateTime.Now,
                Message = message,
                Directory = directory,
                FileName = filename
            };
        }
    }	
}
