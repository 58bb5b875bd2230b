using System;
using System.IO;
using Xunit;

namespace GalvaTia.Tests
{
    [CollectionDefinition("phone", DisableParallelization = true)]
    public class PhoneCollection
    {
    }

    /// <summary>
    /// A fresh phone (its own data folder) and the AS400 stand-in writing into a folder of its own.
    /// </summary>
    [Collection("phone")]
    public abstract class PhoneTest : IDisposable
    {
        /// <summary>
        /// Evaluated per instance, and xUnit creates a new instance for each test, so every test
        /// gets its own root.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "galvatia-" + Guid.NewGuid().ToString("N"));
        protected readonly PhoneProcess Phone;
        protected readonly ServerProcess As400;

        protected PhoneTest()
        {
            Phone = new PhoneProcess(Path.Combine(Root, "phone"));
            As400 = ServerProcess.As400(AS400Out);
            As400.Start();
        }

        protected string AS400Out => Path.Combine(Root, "as400");

        protected void LogIn(string user = "mrossi", string password = "Consegne24")
        {
            Phone.Start();
            Phone.Type("<user>", user);
            Phone.Type("<password>", password);
            Phone.Tap("LOGIN");
            Phone.WaitFor("== HomePage");
        }

        public virtual void Dispose()
        {
            Phone.Dispose();
            As400.Dispose();
            try
            {
                // An IOException here is ignored, so a folder still in use does not fail a test
                // that passed.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
