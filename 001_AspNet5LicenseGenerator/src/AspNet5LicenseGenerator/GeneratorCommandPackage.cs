using System;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using System.Linq;
using System.Security.Cryptography;
using EnvDTE;

using AspNet5LicenseGenerator.Helper;
using AspNet5LicenseGenerator.KenGen;

namespace AspNet5LicenseGenerator
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell. These attributes tell the pkgdef creation
    /// utility what data to put into .pkgdef file.
    /// </para>
    /// <para>
    /// To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.
    /// </para>
    /// </remarks>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)] // Info on this package for Help/About
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GeneratorCommandPackage.PackageGuidString)]
    public sealed class GeneratorCommandPackage : Package
    {
        /// <summary>
        /// GeneratorCommandPackage GUID string.
        /// </summary>
        public const string PackageGuidString = "0686db50-a2c1-4957-b1b6-98475e17fab9";

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneratorCommandPackage"/> class.
        /// </summary>
        public GeneratorCommandPackage()
        {
        }

        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            // Runs after the package is sited, so the GetService call in the GeneratorCommand
            // constructor can resolve services.
            GeneratorCommand.Initialize(this);
            base.Initialize();
        }

        #endregion

    }
}
