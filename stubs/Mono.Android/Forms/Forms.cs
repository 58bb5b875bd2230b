// Stand-in for Xamarin.Forms.Platform.Android's Forms class (Xamarin.Forms.Forms.Init): joins Forms
// to the phone. Device.PlatformServices runs main-thread work and timers on the phone's UI thread,
// Device.Info gives the phone's screen, the idiom is Phone, ISystemResourcesProvider gives the
// Android device styles, and the Export* registrations of the loaded assemblies (the app's
// [assembly: Dependency], ExportRenderer, ExportEffect) are read as Android's Forms.Init reads them.
using System;
using System.Threading;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static int registered;

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.PhonePlatformServices();
            Device.Info = new Platform.Android.PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            if (Interlocked.Exchange(ref registered, 1) == 0)
            {
                DependencyService.Register<ISystemResourcesProvider, Platform.Android.PhoneResourcesProvider>();
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportFontAttribute) });
            }
            IsInitialized = true;
        }
    }

    /// <summary>[assembly: ExportRenderer(typeof(View), typeof(Renderer))]: the Android platform's renderer registration.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
