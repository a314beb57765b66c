using System;
using System.IO;
using System.Reflection;
using global::BelsaLor.Api.Was;
using global::BelsaLor.Work;
using Tests.KMSCC;

namespace Tests.BelsaLor
{
    /// <summary>
    /// The client's classes run in an AppDomain whose base folder is the test output, where a
    /// ServerInfo.xml points EnvServer at the WAS stand-in and at the KMS stand-in as the router, as
    /// the file beside BelsaLor.exe does. The stand-ins live as long as the test run.
    /// </summary>
    public static class BelsaLorHost
    {
        private static readonly Lazy<AppDomain> Domain = new Lazy<AppDomain>(Create);

        public static WasStandInProcess Was { get; private set; }

        public static KmsStandInProcess Router { get; private set; }

        private static AppDomain Create()
        {
            TempDir.IsolateApplicationData();
            Was = new WasStandInProcess("--version 1.2.3 --maintenance true --message Maintenance_tonight");
            Router = new KmsStandInProcess(user: null);
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                Was.Dispose();
                Router.Dispose();
            };
            File.WriteAllText(TempDir.Bin("ServerInfo.xml"),
                $"<ServerInfo><ApiDomain>{Was.Url}</ApiDomain><WebDomain>{Was.Url}</WebDomain>" +
                $"<RouterServerIp>127.0.0.1</RouterServerIp><RouterServerPort>{Router.Port}</RouterServerPort></ServerInfo>");
            var domain = AppDomain.CreateDomain("BelsaLor", null, new AppDomainSetup { ApplicationBase = TempDir.Bin("") });
            domain.SetData("was", Was.Url);
            domain.SetData("router", Router.Port);
            domain.SetData("routerFolder", Router.Folder);
            return domain;
        }

        /// <summary>A new account, signed in as the sign-in window does; returns its email.</summary>
        public static string SignIn()
        {
            var email = Guid.NewGuid().ToString("N").Substring(0, 10) + "@mail.example.com";
            WasApi.Instance.Registration(email, "secret1", "US", "en");
            CommonWork.Login(email, "secret1");
            return email;
        }

        /// <summary>Runs a static test body in the client's domain; a failure there fails the test here.</summary>
        public static void Run(CrossAppDomainDelegate body)
        {
            var runner = (Runner)Domain.Value.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
            var failure = runner.Run(body.Method.DeclaringType.AssemblyQualifiedName, body.Method.Name);
            if (failure != null)
                throw new Xunit.Sdk.XunitException(failure);
        }

        private class Runner : MarshalByRefObject
        {
            public string Run(string typeName, string methodName)
            {
                try
                {
                    Type.GetType(typeName).GetMethod(methodName, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, null);
                    return null;
                }
                catch (TargetInvocationException e)
                {
                    return e.InnerException.ToString();
                }
            }
        }
    }
}
