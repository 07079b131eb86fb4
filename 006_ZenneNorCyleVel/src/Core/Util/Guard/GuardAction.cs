/*
 * Encrypt has the value 0, so it is the default GuardAction.
 */
namespace ZenneNor.CyleVel.Core.Util.Guard
{
    public enum GuardAction
    {
        Encrypt,

        Decrypt
    }
}
