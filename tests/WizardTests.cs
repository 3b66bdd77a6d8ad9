using System;
using System.Collections.Generic;
using System.IO;
using VisualStudio;
using Xunit;

namespace Tests
{
    public class WizardTests
    {
        [Fact]
        public void NewProjectGetsGuidPortAndPhantomJs()
        {
            string temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // The content only needs to survive the copy byte for byte.
            byte[] phantomJs = { 0x4d, 0x5a, 0x90, 0x00 };
            File.WriteAllBytes(Path.Combine(temp, "phantomjs.exe"), phantomJs);
            // C1WebAPIWizard reads PhantomPath once, in its static constructor: this is the only test that touches it.
            Environment.SetEnvironmentVariable("PhantomPath", temp);
            try
            {
                IList<string> added;
                var replacements = Host.NewProject(Path.Combine(temp, "WebApi1"), out added);

                string projectGuid = replacements["$projectguid$"];
                Assert.True(Guid.TryParse(projectGuid, out _));
                // The GUID must be written in lower case.
                Assert.Equal(projectGuid.ToLowerInvariant(), projectGuid);
                // The port must fall within 1000 to 65534, both ends included.
                Assert.InRange(int.Parse(replacements["$serverport$"]), 1000, 65534);
                Assert.Equal(phantomJs, File.ReadAllBytes(Path.Combine(temp, "WebApi1", "phantomjs.exe")));
            }
            finally
            {
                // This also removes the WebApi1 project generated inside the temp folder.
                Directory.Delete(temp, true);
            }
        }
    }
}
