/*
 * Runs a delegate in a new application domain named "UI" that copies the current evidence. The
 * domain is unloaded afterwards, even if the delegate throws.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using Microsoft.CSharp;
using Velrato.Core;
using System.Security.Policy;

namespace InterLinq.Test
{
    using System;
    using System.Security.Permissions;
    using System.Collections.Generic;

    public class WPFTestHelper
    {
        public static void RunTest(CrossAppDomainDelegate toRun)
        {
            AppDomainSetup ads = new AppDomainSetup();
            // Assemblies load from the current working directory, which may differ from the
            // executable's folder.
            ads.ApplicationBase = Directory.GetCurrentDirectory();

            AppDomain newAppDomain = AppDomain.CreateDomain("UI", new Evidence(AppDomain.CurrentDomain.Evidence), ads);
            try
            {
                // The delegate must be static or have a serializable target, because it crosses
                // into the new domain.
                newAppDomain.DoCallBack(toRun);
            }
            finally
            {
                AppDomain.Unload(newAppDomain);
            }
        }
    }
}
