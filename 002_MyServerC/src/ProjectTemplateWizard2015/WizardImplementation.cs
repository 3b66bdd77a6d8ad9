using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TemplateWizard;
using EnvDTE;

namespace ProjectTemplateWizard
{
    public class C1WebAPIWizard : IWizard
    {
        const uint PRESERVE_NEWEST = 2;
        static string PHANTOM_PATH;

        static C1WebAPIWizard()
        {
            // Read once per process in the static constructor, so later changes to PhantomPath are
            // not seen. If the variable is unset, the null concatenates as empty and the path
            // becomes just \phantomjs.exe.
            PHANTOM_PATH = System.Environment.GetEnvironmentVariable("PhantomPath") + @"\phantomjs.exe";
        }

        // This method is called before opening any item that
        // has the OpenInEditor attribute.
        public void BeforeOpeningFile(ProjectItem projectItem)
        {
        }

        public void ProjectFinishedGenerating(Project project)
        {
            project.ProjectItems.AddFromFileCopy(PHANTOM_PATH);
        }

        // This method is only called for item templates,
        // not for project templates.
        public void ProjectItemFinishedGenerating(ProjectItem
            projectItem)
        {
        }

        // This method is called after the project is created.
        public void RunFinished()
        {
        }

        public void RunStarted(object automationObject,
            Dictionary<string, string> replacementsDictionary,
            WizardRunKind runKind, object[] customParams)
        {
            // Add custom parameters.
            replacementsDictionary.Add("$projectguid$", Guid.NewGuid().ToString().ToLower());
            // The upper bound is exclusive, so the port falls between 1000 and 65534.
            replacementsDictionary.Add("$serverport$", new Random().Next(1000, 65535).ToString());
        }

        // This method is only called for item templates,
        // not for project templates.
        public bool ShouldAddProjectItem(string filePath)
        {
            return true;
        }
    }
}
