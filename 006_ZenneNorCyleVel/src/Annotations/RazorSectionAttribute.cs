/*
 * Memberless marker attribute for methods and parameters, inherited by overriding members.
 */
using System;

namespace ZenneNor.CyleVel.Annotations
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute
    {
    }
}
