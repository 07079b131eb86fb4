/*
 * Roles a user can hold on a share, from Viewer to Owner.
 */
namespace ZenneNor.CyleVel.UI.View {
    public enum SharingRole {
        Viewer,
        Reviewer,
        Author,
        Administrator,
        Owner
    }
}
