/*
 * Runs each license generator in turn and records its identity as succeeded or failed, then builds
 * one summary text for the message box. A generator with no products fails at once without
 * PreProcess; otherwise PreProcess runs before GenerateLicense, whose out exception supplies the
 * failure message.
 */
using AspNet5LicenseGenerator.Helper;
using System;
using System.Collections.Generic;
using System.Text;

namespace AspNet5LicenseGenerator.KenGen
{
    internal class Processor
    {
        private IEnumerable<LicenseGenerator> _generators;
        private IList<string> _successProjects = new List<string>();
        /// <summary>
        /// Add throws ArgumentException if two generators report the same identity.
        /// </summary>
        private IDictionary<string, Exception> _failedProjects = new Dictionary<string, Exception>();

        internal static Processor Create(IEnumerable<LicenseGenerator> generators)
        {
            return new Processor(generators);
        }

        private Processor(IEnumerable<LicenseGenerator> generators)
        {
            _generators = generators;
        }

        internal string Run()
        {
            foreach (var generator in _generators)
            {
                this.ProcessGenerator(generator);
            }

            return BuildMsg();
        }

        /// <summary>
        /// With no products, NotSupport decides between the NOT_SUPPORT and NO_C1WEB_APP resource
        /// messages.
        /// </summary>
        private void ProcessGenerator(LicenseGenerator licenseGenerator)
        {
            if (licenseGenerator.Products.Count == 0)
            {
                Exception ex;
                if (licenseGenerator.NotSupport)
                {
                    ex = new Exception(ResourceHelper.GetResourceValue(ResourceHelper.ResourceName.NOT_SUPPORT));
                }
                else
                {
                    ex = new Exception(ResourceHelper.GetResourceValue(ResourceHelper.ResourceName.NO_C1WEB_APP));
                }
                _failedProjects.Add(licenseGenerator.GeneratorIdentity, ex);
                return;
            }
            // Sets AppName, which GetLicenseContent embeds in every encrypted key.
            licenseGenerator.PreProcess();
            Exception exception = null;
            bool success = licenseGenerator.GenerateLicense(out exception);
            if (success)
            {
                this._successProjects.Add(licenseGenerator.GeneratorIdentity);
            }
            else
            {
                this._failedProjects.Add(licenseGenerator.GeneratorIdentity, exception);
            }
        }

        /// <summary>
        /// Success heading with one "- name" line each and a blank line, then failure heading with
        /// "- name: message" lines. A single success "Web1" gives the heading, "- Web1" and a blank
        /// line; with both lists empty only the NO_PROJECTS text is returned.
        /// </summary>
        private string BuildMsg()
        {
            var sb = new StringBuilder();
            if (_successProjects.Count > 0)
            {
                sb.AppendLine(ResourceHelper.GetResourceValue(ResourceHelper.ResourceName.GEN_SUCCESS));
                foreach (var project in _successProjects)
                {
                    sb.Append("- ");
                    sb.AppendLine(project);
                }
                sb.AppendLine();
            }

            if (_failedProjects.Count > 0)
            {
                sb.AppendLine(ResourceHelper.GetResourceValue(ResourceHelper.ResourceName.GEN_FAILED));
                foreach (var project in _failedProjects)
                {
                    sb.Append("- ");
                    sb.Append(project.Key);
                    sb.Append(": ");
                    sb.AppendLine(project.Value.Message);
                }
            }
            if (sb.Length == 0)
            {
                sb.AppendLine(ResourceHelper.GetResourceValue(ResourceHelper.ResourceName.NO_PROJECTS));
            }

            return sb.ToString();
        }
    }
}
