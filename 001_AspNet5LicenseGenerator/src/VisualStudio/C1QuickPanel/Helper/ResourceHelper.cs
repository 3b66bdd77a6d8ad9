/*
 * Looks up strings in the executing assembly's "VSPackage" resources, using the names of the
 * ResourceName enum members as keys.
 */
using System.Resources;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace AspNet5LicenseGenerator.Helper
{
	[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
	static class ResourceHelper
	{
		private static ResourceManager _rm = new ResourceManager("VSPackage", Assembly.GetExecutingAssembly());

		internal enum ResourceName
		{
			DIALOG_TITLE,
			STARTUP_FILE_DENIED,
			CODE_INJECT_FAILED,
			GEN_FAILED,
			GEN_SUCCESS,
			NO_C1WEB_APP,
			INVALID_LICENSE,
			PRODUCT_EXPIRED_LICENSE,
			TRIAL_EXPIRED_LICENSE,
			NOT_SUPPORT,
			NO_PROJECTS,
            EVALUATION_LICENSE,
        };

		internal static string GetResourceValue(ResourceName key)
		{
			// The member name is the resource key, so renaming a member changes which string is
			// read.
			return _rm.GetString(key.ToString());
		}

    }
}
