/*
 * Setup wizard pages, nested in a static class so callers write
 * FlowDirection.WizardWindow.fdWelcomePage and so on.
 */
namespace ZenneNor.CyleVel.UI.ViewModel.Wizard {        
    public static class FlowDirection {
        public enum WizardWindow
        {
            fdWelcomePage,
            fdCompleteDataPage,
            fdServerUrlPage,
            fdErrorPage
        }
    }
}
