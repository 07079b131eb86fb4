/*
 * Kinds of participant by numeric code, from single users to resource groups.
 */
namespace ZenneNor.Public.Ajax.Common
{
    public enum ParticipantType
    {
        Undefined      = 0,
        User           = 1,
        UserGroup      = 2,
        Resource       = 3,
        ResourceGroup  = 4,
        ExternalUser   = 5
    }
}
