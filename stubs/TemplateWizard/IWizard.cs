// Stand-in for Microsoft.VisualStudio.TemplateWizardInterface, which NuGet does not serve: the interface
// through which Visual Studio's template engine calls a project template's wizard, with the members that
// C1WebAPIWizard implements. It uses the EnvDTE types of forward_definitions.cs.
namespace Microsoft.VisualStudio.TemplateWizard
{
    using System.Collections.Generic;
    using EnvDTE;

    public interface IWizard
    {
        void BeforeOpeningFile(ProjectItem projectItem);

        void ProjectFinishedGenerating(Project project);

        void ProjectItemFinishedGenerating(ProjectItem projectItem);

        void RunFinished();

        void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams);

        bool ShouldAddProjectItem(string filePath);
    }

    public enum WizardRunKind
    {
        AsNewItem,
        AsNewProject,
        AsMultiProject,
    }
}
