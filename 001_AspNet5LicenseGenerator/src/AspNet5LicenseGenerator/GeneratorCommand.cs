using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.ComponentModel.Design;
using System.Globalization;
using AspNet5LicenseGenerator.Helper;

namespace AspNet5LicenseGenerator
{
    /// <summary>
    /// Command handler
    /// </summary>
    internal sealed class GeneratorCommand
    {
        /// <summary>
        /// Command ID.
        /// </summary>
        public const int CommandId = 0x0100;

        /// <summary>
        /// Command menu group (command set GUID).
        /// </summary>
        public static readonly Guid CommandSet = new Guid("b497e552-f921-4629-9e7c-3d741ad52727");

        /// <summary>
        /// VS Package that provides this command, not null.
        /// </summary>
        private readonly Package package;

        /// <summary>
        /// Gets the instance of the command.
        /// </summary>
        public static GeneratorCommand Instance
        {
            // Set only by Initialize.
            get;
            private set;
        }

        /// <summary>
        /// Gets the service provider from the owner package.
        /// </summary>
        private System.IServiceProvider ServiceProvider
        {
            get
            {
                // The package itself serves as the service provider.
                return this.package;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneratorCommand"/> class.
        /// Adds our command handlers for menu (commands must exist in the command table file)
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        private GeneratorCommand(Package package)
        {
            if (package == null)
            {
                throw new ArgumentNullException("package");
            }

            this.package = package;

            // If the menu command service is unavailable, no command is registered and the menu
            // item does nothing.
            OleMenuCommandService commandService = this.ServiceProvider.GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (commandService != null)
            {
                // CommandSet and CommandId must match the entry in the command table file.
                var menuCommandID = new CommandID(CommandSet, CommandId);
                var menuItem = new MenuCommand(this.MenuItemCallback, menuCommandID);
                commandService.AddCommand(menuItem);
            }

        }

        /// <summary>
        /// Initializes the singleton instance of the command.
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        public static void Initialize(Package package)
        {
            // Each call replaces the instance and registers the command again.
            GeneratorCommand.Instance = new GeneratorCommand(package);
        }

        /// <summary>
        /// This function is the callback used to execute the command when the menu item is clicked.
        /// See the constructor to see how the menu item is associated with this function using
        /// OleMenuCommandService service and MenuCommand class.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void MenuItemCallback(object sender, EventArgs e)
        {
            // The whole solution is passed on and the result text is shown as is in the dialog.
            var sln = this.ServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            string body = ProjectHelper.GenerateKey(sln);
            
            string msg = String.Format(CultureInfo.CurrentCulture, body);

            string title = ResourceHelper.GetResourceValue(ResourceHelper.ResourceName.DIALOG_TITLE);

            // Show a message box with the result
            VsShellUtilities.ShowMessageBox(
                this.ServiceProvider,
                msg,
                title,
                OLEMSGICON.OLEMSGICON_INFO,
                OLEMSGBUTTON.OLEMSGBUTTON_OK,
                OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);

        }
    }
}
