/*
 * Marks command classes that ReflectionAttributeIPCCommandFactory creates and offers.
 */
using System;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PublicIPCCommandAttribute: Attribute
    {
       
    }
}
