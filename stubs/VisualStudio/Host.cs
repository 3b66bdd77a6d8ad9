// Stand-in for Visual Studio, the host of both add-ons, which can't run here. It plays only VS's part:
// "generate <solution-folder>" opens the folder as a solution, loads GeneratorCommandPackage and runs its
// command's work, printing what the message box would show (VsShellUtilities.ShowMessageBox needs WPF,
// which Mono lacks); "new-project <project-folder>" runs C1WebAPIWizard as the template engine does.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using AspNet5LicenseGenerator;
using AspNet5LicenseGenerator.Helper;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TemplateWizard;
using ProjectTemplateWizard;
using Members = System.Collections.Generic.Dictionary<string, System.Func<object[], object>>;

namespace VisualStudio
{
    public static class Host
    {
        static int Main(string[] args)
        {
            try
            {
                if (args.Length == 2 && args[0] == "generate")
                {
                    var package = LoadPackage(OpenSolution(args[1]));
                    Console.WriteLine(ResourceHelper.GetResourceValue(ResourceHelper.ResourceName.DIALOG_TITLE));
                    Console.Write(RunCommand(package));
                    return 0;
                }
                if (args.Length == 2 && args[0] == "new-project")
                {
                    IList<string> added;
                    var replacements = NewProject(args[1], out added);
                    Console.WriteLine("$projectguid$ = " + replacements["$projectguid$"]);
                    Console.WriteLine("$serverport$ = " + replacements["$serverport$"]);
                    foreach (var file in added)
                    {
                        Console.WriteLine("added " + file);
                    }
                    return 0;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.GetBaseException().Message);
                return 1;
            }
            Console.Error.WriteLine("usage: VisualStudio.exe generate <solution-folder> | new-project <project-folder>");
            return 2;
        }

        /// <summary>
        /// Loads the package as VS does: the solution is its SVsSolution service, and Initialize is what SetSite calls.
        /// </summary>
        public static GeneratorCommandPackage LoadPackage(IVsSolution solution)
        {
            var package = new GeneratorCommandPackage();
            ((IServiceContainer)package).AddService(typeof(SVsSolution), solution);
            typeof(Package).GetMethod("Initialize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(package, null);
            var commands = (IMenuCommandService)((IServiceProvider)package).GetService(typeof(IMenuCommandService));
            if (commands.FindCommand(new CommandID(GeneratorCommand.CommandSet, GeneratorCommand.CommandId)) == null)
            {
                throw new InvalidOperationException("GeneratorCommandPackage registered no command " + GeneratorCommand.CommandSet + ":" + GeneratorCommand.CommandId);
            }
            return package;
        }

        /// <summary>
        /// The command's work: the message that its callback shows for the package's solution.
        /// </summary>
        public static string RunCommand(GeneratorCommandPackage package)
        {
            return ProjectHelper.GenerateKey((IVsSolution)((IServiceProvider)package).GetService(typeof(SVsSolution)));
        }

        /// <summary>
        /// Opens a folder as a solution: each subfolder is a project, loaded when it holds a project file.
        /// </summary>
        public static IVsSolution OpenSolution(string folder)
        {
            var projects = Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal).Select(OpenProject).ToList();
            return Dispatch.Create<IVsSolution>(new Members {
                { "GetProjectEnum", a => { a[2] = EnumHierarchies(projects); return VSConstants.S_OK; } } });
        }

        static IEnumHierarchies EnumHierarchies(IList<IVsHierarchy> projects)
        {
            int next = 0;
            return Dispatch.Create<IEnumHierarchies>(new Members {
                { "Reset", a => { next = 0; return VSConstants.S_OK; } },
                { "Next", a =>
                    {
                        uint fetched = 0;
                        while (fetched < (uint)a[0] && next < projects.Count)
                        {
                            ((IVsHierarchy[])a[1])[fetched++] = projects[next++];
                        }
                        a[2] = fetched;
                        return fetched == (uint)a[0] ? VSConstants.S_OK : VSConstants.S_FALSE;
                    } } });
        }

        static IVsHierarchy OpenProject(string folder)
        {
            string name = Path.GetFileName(folder);
            string file = new[] { "*.xproj", "*.csproj", "*.vbproj" }.SelectMany(p => Directory.GetFiles(folder, p)).FirstOrDefault() ?? "";
            var project = Dispatch.Create<EnvDTE.Project>(new Members {
                { "get_Name", a => name },
                { "get_FullName", a => file },
                { "get_Properties", a => Properties("AssemblyName", name) },
                { "get_ProjectItems", a => Dispatch.Create<EnvDTE.ProjectItems>(new Members {
                    { "Item", i => ProjectItem(folder, (string)i[0]) } }) } });
            return Dispatch.Create<IVsProjectHierarchy>(new Members {
                { "GetProperty", a => { a[2] = project; return VSConstants.S_OK; } } });
        }

        static EnvDTE.ProjectItem ProjectItem(string folder, string fileName)
        {
            string path = Path.Combine(folder, fileName);
            if (!File.Exists(path))
            {
                throw new ArgumentException("The project has no item " + fileName);
            }
            return Dispatch.Create<EnvDTE.ProjectItem>(new Members { { "get_Properties", a => Properties("FullPath", path) } });
        }

        static EnvDTE.Properties Properties(string name, object value)
        {
            var property = Dispatch.Create<EnvDTE.Property>(new Members { { "get_Value", a => value } });
            return Dispatch.Create<EnvDTE.Properties>(new Members {
                { "Item", a => (string)a[0] == name ? property : throw new ArgumentException("No property " + a[0]) } });
        }

        /// <summary>
        /// Creates a project as the template engine does, through the wizard; gives the replacements and the files added.
        /// </summary>
        public static Dictionary<string, string> NewProject(string folder, out IList<string> added)
        {
            IWizard wizard = new C1WebAPIWizard();
            var replacements = new Dictionary<string, string> { { "$safeprojectname$", new DirectoryInfo(folder).Name } };
            wizard.RunStarted(null, replacements, WizardRunKind.AsNewProject, new object[0]);
            Directory.CreateDirectory(folder);
            var files = new List<string>();
            // forward_definitions' EnvDTE types are embedded interop types, which C# can't name outside their assembly.
            Assembly wizardAssembly = typeof(IWizard).Assembly;
            object items = Dispatch.Create(wizardAssembly.GetType("EnvDTE.ProjectItems"), new Members {
                { "AddFromFileCopy", a => { files.Add(AddFromFileCopy(folder, (string)a[0])); return null; } } });
            object project = Dispatch.Create(wizardAssembly.GetType("EnvDTE.Project"), new Members { { "get_ProjectItems", a => items } });
            typeof(IWizard).GetMethod("ProjectFinishedGenerating").Invoke(wizard, new[] { project });
            wizard.RunFinished();
            added = files;
            return replacements;
        }

        /// <summary>
        /// Copies the file into the project folder, as VS does; VS on Windows reads '\' as a separator.
        /// </summary>
        static string AddFromFileCopy(string folder, string filePath)
        {
            string source = filePath.Replace('\\', Path.DirectorySeparatorChar);
            string target = Path.Combine(folder, Path.GetFileName(source));
            File.Copy(source, target);
            return target;
        }
    }

    /// <summary>
    /// A project in VS is one object that is both its IVsProject and its IVsHierarchy.
    /// </summary>
    public interface IVsProjectHierarchy : IVsProject, IVsHierarchy
    {
    }

    /// <summary>
    /// Answers the members of a VS interface that are called, by name; any other member throws.
    /// </summary>
    public class Dispatch : DispatchProxy
    {
        Members _members;

        internal static T Create<T>(Members members)
        {
            return (T)Create(typeof(T), members);
        }

        internal static object Create(Type type, Members members)
        {
            var proxy = typeof(DispatchProxy).GetMethod("Create").MakeGenericMethod(type, typeof(Dispatch)).Invoke(null, null);
            ((Dispatch)proxy)._members = members;
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Func<object[], object> member;
            if (!_members.TryGetValue(targetMethod.Name, out member))
            {
                throw new NotImplementedException(targetMethod.DeclaringType.Name + "." + targetMethod.Name);
            }
            return member(args);
        }
    }
}
