using System;
using System.ComponentModel.Design;
using System.IO;
using System.Text;
using AspNet5LicenseGenerator;
using AspNet5LicenseGenerator.Helper;
using VisualStudio;
using Xunit;
using static AspNet5LicenseGenerator.Helper.ResourceHelper.ResourceName;

namespace Tests
{
    public class LicenseGeneratorTests : IDisposable
    {
        const string Startup = "public class Startup\n{\n    public Startup(IHostingEnvironment env)\n    {\n    }\n}\n";

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty solution
        /// folder, which Dispose deletes along with everything in it.
        /// </summary>
        readonly string _solution = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(_solution, true);
        }

        /// <summary>
        /// A null argument leaves that file out. A null projectFile gives a folder with no project
        /// file, as for e_unloaded.
        /// </summary>
        void AddProject(string name, string projectFile, string projectJson, string startup)
        {
            string folder = Directory.CreateDirectory(Path.Combine(_solution, name)).FullName;
            if (projectFile != null) File.WriteAllText(Path.Combine(folder, projectFile), "");
            if (projectJson != null) File.WriteAllText(Path.Combine(folder, "project.json"), projectJson);
            if (startup != null) File.WriteAllText(Path.Combine(folder, "Startup.cs"), startup);
        }

        [Fact]
        public void PackageRegistersTheCommand()
        {
            var package = Host.LoadPackage(Host.OpenSolution(_solution));

            var commands = (IMenuCommandService)((IServiceProvider)package).GetService(typeof(IMenuCommandService));
            Assert.NotNull(commands.FindCommand(new CommandID(GeneratorCommand.CommandSet, GeneratorCommand.CommandId)));
        }

        [Fact]
        public void UnlicensedAndUnsupportedProjectsFailAndStartupStaysAsItWas()
        {
            AddProject("a_mvc", "a_mvc.xproj", "{ \"dependencies\": { \"C1.Web.Mvc\": \"1.0.0\" } }", Startup);
            // The package sits under a framework entry, and its .ja suffix is dropped from the
            // report: it must show as C1.Web.Api.
            AddProject("b_api", "b_api.xproj", "{ \"frameworks\": { \"dnx451\": { \"dependencies\": { \"C1.Web.Api.ja\": \"1.0.0\" } } } }", Startup);
            AddProject("c_plain", "c_plain.xproj", "{ \"dependencies\": { \"Newtonsoft.Json\": \"9.0.1\" } }", Startup);
            AddProject("d_vb", "d_vb.vbproj", null, null);
            AddProject("e_unloaded", null, "{ \"dependencies\": { \"C1.Web.Mvc\": \"1.0.0\" } }", Startup);

            string msg = Host.RunCommand(Host.LoadPackage(Host.OpenSolution(_solution)));

            // e_unloaded has no project file, so it must not appear in the message. Each line ends
            // with a newline, hence the trailing empty entry.
            Assert.Equal(string.Join(Environment.NewLine,
                ResourceHelper.GetResourceValue(GEN_FAILED),
                "- a_mvc: C1.Web.Mvc " + ResourceHelper.GetResourceValue(INVALID_LICENSE),
                "- b_api: C1.Web.Api " + ResourceHelper.GetResourceValue(INVALID_LICENSE),
                "- c_plain: " + ResourceHelper.GetResourceValue(NO_C1WEB_APP),
                "- d_vb: " + ResourceHelper.GetResourceValue(NOT_SUPPORT),
                ""), msg);
            // d_vb is left out because it has no Startup.cs. The byte comparison means any rewrite
            // fails, even one that only changes encoding or line endings.
            foreach (var project in new[] { "a_mvc", "b_api", "c_plain", "e_unloaded" })
            {
                Assert.Equal(Encoding.UTF8.GetBytes(Startup), File.ReadAllBytes(Path.Combine(_solution, project, "Startup.cs")));
            }
        }

        [Fact]
        public void EmptySolutionHasNoProjects()
        {
            string msg = Host.RunCommand(Host.LoadPackage(Host.OpenSolution(_solution)));

            // With no projects, the message is only the NO_PROJECTS line and its newline, with no
            // GEN_FAILED header.
            Assert.Equal(ResourceHelper.GetResourceValue(NO_PROJECTS) + Environment.NewLine, msg);
        }
    }
}
