/*
 * Builds license key assignments for one project and writes them into its Startup.cs. PreProcess
 * reads the assembly name into AppName, which is embedded in each encrypted key, so it must run
 * before GenerateLicense. GenerateLicense turns Products into one assignment per product and
 * inserts them at the end of the Startup constructor, replacing earlier assignments. Failures come
 * back as an exception through an out parameter rather than being thrown.
 */
using AspNet5LicenseGenerator.Helper;
using AspNet5LicenseGenerator.License;
using EnvDTE;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;


namespace AspNet5LicenseGenerator.KenGen
{
    internal class LicenseGenerator
    {
        private List<ProductInfo> _products = new List<ProductInfo>();
        private Project _project;

        internal LicenseGenerator(Project project)
        {
            _project = project;
        }

        internal List<ProductInfo> Products {
            get { return _products; }
            set { _products = value; }
        }
        internal string AppName { get; set; }

        internal bool IsVB { get; set; }

        /// <summary>
        /// Name under which Processor reports this project's result; derived types may override it.
        /// </summary>
        internal virtual string GeneratorIdentity
        {
            get { return _project.Name; }
        }

        internal string StartupFilePath { get; set; }

        internal bool NotSupport { get; set; }

        internal virtual bool PreProcess()
        {
            this.AppName = Convert.ToString(_project.Properties.Item("AssemblyName").Value);
            return true;
        }

        /// <summary>
        /// Any exception, including a rejected product status or a failed injection, is handed back
        /// through exception with false; true only when the file was modified and saved.
        /// </summary>
        internal bool GenerateLicense(out Exception exception)
        {
            exception = null;
            try
            {
                string licenseContent = this.GetLicenseContent(Products);
                return ModifyStartupFile(licenseContent);
            }
            catch (Exception e)
            {
                exception = e;
            }
            return false;
        }

        /// <summary>
        /// Emits one line per product: a newline, twelve spaces, then for example
        /// C1.Web.Mvc.LicenseManager.Key = "…"; with the quoted text encrypted from
        /// "name,runtimeKey,AppName". Trial products get a trailing // comment. An Unknown, Expired
        /// or TrialExpired product throws and stops the whole project before anything is written.
        /// </summary>
        private string GetLicenseContent(List<ProductInfo> licensedProductList)
        {
            StringBuilder sb = new StringBuilder();
 
            for (int produtcIndex = 0; produtcIndex < licensedProductList.Count; produtcIndex++)
            {
                ProductInfo licenseItem = licensedProductList[produtcIndex];
                ProductStatus status = licenseItem.Status;
                string productName = licenseItem.Name;
                string keyFieldName = licenseItem.KeyFieldName;
                switch (status)
                {
                    case ProductStatus.Unknown:
                        throw new Exception(String.Format("{0} {1}", productName, ResourceHelper.GetResourceValue(ResourceHelper.ResourceName.INVALID_LICENSE)));
                    case ProductStatus.Expired:
                        throw new Exception(String.Format("{0} {1}", productName, ResourceHelper.GetResourceValue(ResourceHelper.ResourceName.PRODUCT_EXPIRED_LICENSE)));
                    case ProductStatus.TrialExpired:
                        throw new Exception(String.Format("{0} {1}", productName, ResourceHelper.GetResourceValue(ResourceHelper.ResourceName.TRIAL_EXPIRED_LICENSE)));
                    default:
                        break;
                }
                sb.Append(Environment.NewLine);
                sb.Append(keyFieldName.PadLeft(12 + keyFieldName.Length));
                sb.Append(" = \"");
                string productInfo = String.Format("{0},{1},{2}", productName, licensedProductList[produtcIndex].RuntimeKey, AppName);
                sb.Append(C1.Util.Licensing.ProductLicense.Encrypt(productInfo, true));
                sb.Append("\";");
                if(status == ProductStatus.Trail)
                {
                    sb.Append("//");
                    sb.Append(ResourceHelper.GetResourceValue(ResourceHelper.ResourceName.EVALUATION_LICENSE));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns false without throwing when StartupFilePath is null. Otherwise it uses the first
        /// line containing "public Startup" whose braces close, injects the content and rewrites
        /// the file. It throws if no such block is found, and replaces an access-denied error on
        /// Startup.cs with a localized message.
        /// </summary>
        private bool ModifyStartupFile(string licenseContent)
        {
            bool isStartupModified = false;
            if (this.StartupFilePath != null)
            {
                List<string> allLines = new List<string>(File.ReadAllLines(StartupFilePath));

                for (int i = 0; i < allLines.Count; i++)
                {
                    if (allLines[i].IndexOf("public Startup") >= 0)
                    {
                        int endOfStartupClosingIndex = FindEndOfStartup(i, allLines);
                        if (endOfStartupClosingIndex > 0)
                        {
                            InjectCode(i, endOfStartupClosingIndex, allLines, licenseContent);
                            isStartupModified = true;
                            break;
                        }
                    }
                }
                if (!isStartupModified)
                {
                    throw new Exception(ResourceHelper.GetResourceValue(ResourceHelper.ResourceName.CODE_INJECT_FAILED));
                }
                try
                {
                    File.WriteAllLines(StartupFilePath, allLines);
                }
                catch (Exception e)
                {
                    if (e.Message.EndsWith("Startup.cs' is denied."))
                    {
                        throw new Exception(ResourceHelper.GetResourceValue(ResourceHelper.ResourceName.STARTUP_FILE_DENIED));
                    }
                    throw e;
                }

            }
            return isStartupModified;
        }

        private void InjectCode(int startIndex, int endIndex, List<string> allLines, string licenseContent)
        {
            for (int i = startIndex; i <= endIndex; i++)
            {
                string line = allLines[i];
                bool codeIsExisted = (line.IndexOf("C1.Web") >= 0 && line.IndexOf("LicenseManager.Key") > 0);
                if (codeIsExisted)
                {
                    allLines.RemoveAt(i);
                    i--;
                    endIndex--;
                }
            }
            string endLineOfStartup = allLines[endIndex - 1];
            allLines[endIndex - 1] = endLineOfStartup.Insert(endLineOfStartup.Length, licenseContent);

        }

        /// <summary>
        /// Returns the line where the brace depth, counted from the start line, first returns to
        /// zero, or -1 if it never does; braces inside strings or comments count too.
        /// </summary>
        private int FindEndOfStartup(int startLineIndex, List<string> allLines)
        {
            Stack<Char> charStack = new Stack<char>();//used to check count of "{"

            for (int currentLine = startLineIndex; currentLine < allLines.Count; currentLine++)
            {
                string str = allLines[currentLine];

                for (int j = 0; j < str.Length; j++)
                {
                    switch (str[j])
                    {
                        case '{':
                            charStack.Push('{');
                            break;
                        case '}':
                            charStack.Pop();
                            if (charStack.Count == 0)
                            {
                                return currentLine;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            return -1;
        }
    }
}
