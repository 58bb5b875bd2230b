/*
 * Updates the app itself from a downloaded package. OnCreate asks the user to confirm, and OK
 * leads through OkAction to Download, which fetches the package with WebClient into the app's
 * external Downloads folder. When the transfer ends, Extract checks that the file exists and
 * Install opens the system package installer on it. LocalReceiver is a separate path driven by a
 * DownloadManager completion broadcast: it checks that the matching download succeeded, then
 * either opens the installer or, when an su binary is found, installs without a prompt through pm
 * install -r. The SHOWNOTE flags gate diagnostic toasts.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Java.IO;
using Java.Lang;
using Process = Java.Lang.Process;

namespace GalvaTia.Droid
{
    [Activity(Label = "GalvaTia")]
    public class ShowNote : Activity
    {
        public static readonly string AppImsDownloadUrl = "https://" + "//updates.example/" + Application.Context.PackageName + ".apk";

        /// <summary>
        /// A wildcard pattern for Directory.GetFiles; any matching file in the public Downloads
        /// folder is treated as an earlier package and deleted before a new download.
        /// </summary>
        private const string apkPattren = "it.obteren*.galvatia*";

        private BroadcastReceiver receiver;
        private long enqueue;
        private DownloadManager dm;
        /// <summary>
        /// Holds the result of the last file deletion in OkAction, and DeleteAndInstall proceeds
        /// only when it is true.
        /// </summary>
        private bool isDeleted;

        /// <summary>
        /// Set to false here, so the diagnostic toasts in this activity are not shown.
        /// </summary>
        private bool SHOWNOTE = false;


        private void OkAction(object sender, DialogClickEventArgs e)
        {
            try
            {
                Toast.MakeText(ApplicationContext, "Download app...Attendere", ToastLength.Long).Show();
                dm = (DownloadManager)GetSystemService(DownloadService);

                // Older packages are looked for in the shared public Downloads folder, while
                // Download writes into the app-specific one.
                string path = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads)
            .AbsolutePath;

                string[] files = System.IO.Directory.GetFiles(path, apkPattren);

                // GetFiles returns an empty array when nothing matches, so the Length check is
                // what chooses between the delete path and the first-install path.
                if (files != null && files.Length > 0)
                {
                    if (SHOWNOTE)
                    {
                        Toast.MakeText(ApplicationContext, "DELETE&INSTALL", ToastLength.Long).Show();
                    }
                    foreach (var item in files)
                    {
                        Java.IO.File file = new Java.IO.File(item);
                        // The flag is overwritten on each pass, so it reflects only the last file:
                        // if the first deletion fails and the second succeeds, DeleteAndInstall
                        // still downloads.
                        isDeleted = file.Delete();
                    }

                    DeleteAndInstall();
                }
                else
                {
                    if (SHOWNOTE)
                    {
                        Toast.MakeText(ApplicationContext, "FIRSTTIME", ToastLength.Long).Show();
                    }
                    FirstTimeInstall();
                }
            }
            catch (System.Exception ex)
            {
                App.TrackError(ex);
            }

        }

        /// <summary>
        /// Cancel closes the activity without downloading anything.
        /// </summary>
        private void CancelAction(object sender, DialogClickEventArgs e)
        {
            Finish();
        }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The dialog's buttons drive the rest of the flow, with OK going to OkAction and
            // Cancel finishing the activity.
            using (AlertDialog.Builder alert = new AlertDialog.Builder(this))
            {
                alert.SetTitle("Avviso");
                alert.SetMessage("Verrà scaricato l'aggiornamento e installato. Continuare?");
                alert.SetPositiveButton("OK", OkAction);
                alert.SetNegativeButton("Cancel", CancelAction);
                Dialog dialog = alert.Create();
                dialog.Show();
            }
        }

        private void FirstTimeInstall()
        {
            DownloadAndInstall();
        }

        /// <summary>
        /// Shows an error toast instead of downloading when the last deletion in OkAction failed.
        /// </summary>
        private void DeleteAndInstall()
        {
            if (isDeleted)
            {
                DownloadAndInstall();
            }
            else
            {
                Toast.MakeText(ApplicationContext, "Errore durante l'aggiornamento...Riprova più tardi.", ToastLength.Long).Show();
            }

        }

        /// <summary>
        /// Catches exceptions thrown synchronously by Download; the outcome of the asynchronous
        /// transfer itself reaches only the completion handler.
        /// </summary>
        private void DownloadAndInstall()
        {
            try
            {
                if (SHOWNOTE)
                {
                    Toast.MakeText(ApplicationContext, "DownloadAndInstall()", ToastLength.Long).Show();
                }
                Download(AppImsDownloadUrl);
            }
            catch (System.Exception ex)
            {
                if (SHOWNOTE)
                {
                    Toast.MakeText(ApplicationContext, $"D&I:{ex}", ToastLength.Long).Show();
                }
                App.TrackError(ex);
            }
           
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Back finishes the activity, and the key is still passed on to the base handler.
            if (keyCode == Keycode.Back)
            {
                Finish();
            }

            return base.OnKeyDown(keyCode, e);
        }

        public void Download(string remoteUri)
        {

            // The target is the app-specific external Downloads directory, with the package name
            // and an .apk suffix; Extract rebuilds the same path, so the two must stay in step.
            string apkPath = System.IO.Path.Combine(GetExternalFilesDir (Android.OS.Environment.DirectoryDownloads).AbsolutePath, Application.Context.PackageName + ".apk");

            using (var client = new WebClient())
            {
                try
                {
                    remoteUri = "https://updates.example/it.obteren.galvatia.apk";
                    System.Uri uri;
                    System.Uri.TryCreate(remoteUri, UriKind.Absolute, out uri);
                    // The handlers are attached before DownloadFileAsync, which returns at once,
                    // and Extract runs when the transfer ends.
                    client.DownloadFileCompleted += new AsyncCompletedEventHandler(Extract);
                    client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgessChanged);

                    client.DownloadFileAsync(uri, apkPath);

                    return;
                }
                catch (System.Exception ex)
                {

                    System.Console.WriteLine(ex.ToString());
                    return;
                }
            }
        }

        /// <summary>
        /// Installs whenever a file exists at the expected path, whatever outcome is reported in e.
        /// </summary>
        public void Extract(object sender, AsyncCompletedEventArgs e)
        {

            System.Console.WriteLine("File has been downloaded.");
            string apkPath = System.IO.Path.Combine(GetExternalFilesDir (Android.OS.Environment.DirectoryDownloads).AbsolutePath, Application.Context.PackageName + ".apk");

            if (System.IO.File.Exists(apkPath))
            {
                System.Console.WriteLine("File found!.");
                Install(apkPath);
            }
        }

        public void ProgessChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            System.Console.WriteLine(string.Format("Download status: {0}%.", e.ProgressPercentage));
        }

        private void Install(string filePath)
        {

            try
            {
                Intent intent = new Intent(Intent.ActionView);

                // The grant flags let the installer read the content URI, and NewTask allows the
                // installer to start as its own task.
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop | ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission | ActivityFlags.FromBackground);

                var file = new Java.IO.File(filePath);

                // From Android N a file URI cannot be handed to another app, so a content URI is
                // built through the FileProvider registered under this authority; earlier versions
                // take the plain file URI.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    Android.Net.Uri uri = FileProvider.GetUriForFile(ApplicationContext, "it.obteren.galvatia.fileprovider", file);
                    intent.SetDataAndType(uri, "application/vnd.android.package-archive");
                }

                else
                {
                    intent.SetDataAndType(Android.Net.Uri.Parse("file://" + file), "application/vnd.android.package-archive");
                }

                StartActivity(intent);
                Toast.MakeText(ApplicationContext, "Installo Applicazione...", ToastLength.Long).Show();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }
    }

    /// <summary>
    /// Handles a DownloadManager completion broadcast for the download whose ID is passed in as
    /// Enqueue, and uses the parent activity to locate the downloaded file and start the installer.
    /// </summary>
    public class LocalReceiver : BroadcastReceiver
    {
        private readonly Context ApplicationContext;
        private readonly long enqueue;
        private readonly DownloadManager dm;

        private Activity _parent;

        /// <summary>
        /// Set to true here, so the diagnostic toasts in OnReceive are shown.
        /// </summary>
        private bool SHOWNOTE = true;

        public LocalReceiver(Context applicationContext, long Enqueue, DownloadManager DM, Activity parent)
        {
            ApplicationContext = applicationContext;
            enqueue = Enqueue;
            dm = DM;
            _parent = parent;
        }

        /// <summary>
        /// The device counts as rooted when an su binary exists in any directory that FindBinary
        /// checks.
        /// </summary>
        private static bool isRooted()
        {
            return FindBinary("su");
        }

        /// <summary>
        /// Checks the fixed directory list in order and stops at the first one that contains a file
        /// with the given name; it returns false if none does.
        /// </summary>
        public static bool FindBinary(string binaryName)
        {
            bool found = false;

            if (!found)
            {
                string[] places = { "/sbin/", "/system/bin/", "/system/xbin/", "/data/local/xbin/",
										  "/data/local/bin/", "/system/sd/xbin/", "/system/bin/failsafe/", "/data/local/" };

                foreach (string where in places)
                {
                    if (new Java.IO.File(where + binaryName).Exists())
                    {
                        found = true;
                        break;
                    }
                }
            }

            return found;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                string action = intent.Action;


                // Broadcasts with any other action are ignored.
                if (DownloadManager.ActionDownloadComplete.Equals(action))
                {
                    Toast.MakeText(ApplicationContext, "Download Completato", ToastLength.Short).Show();

                    // Defaults to 0 when the intent carries no download ID.
                    long downloadId = intent.GetLongExtra(DownloadManager.ExtraDownloadId, 0);

                    DownloadManager.Query query = new DownloadManager.Query();
                    // The query uses the ID stored at construction, not the one from the
                    // broadcast; the two are compared further down.
                    query.SetFilterById(enqueue);

                    ICursor cursor = dm.InvokeQuery(query);

                    // MoveToFirst is false when the download is not found, and then nothing is
                    // installed and the cursor is only closed.
                    if (cursor.MoveToFirst())
                    {
                        int columnIndex = cursor.GetColumnIndex(DownloadManager.ColumnStatus);
                        if (DownloadStatus.Successful == (DownloadStatus)cursor.GetInt(columnIndex))
                        {
                            if (SHOWNOTE)
                            {
                                Toast.MakeText(ApplicationContext, "OnReceive().OK", ToastLength.Short).Show();
                            }

                            string uriString = cursor.GetString(cursor.GetColumnIndex(DownloadManager.ColumnLocalUri));

                            // Compares the broadcast's download ID with the first column of the
                            // queried row, and installation happens only when they match.
                            if (downloadId == cursor.GetInt(0))
                            {
                                // Without root, the system installer opens on a FileProvider
                                // content URI and the user confirms the install.
                                if (!isRooted())
                                {
                                    Intent installIntent = new Intent(Intent.ActionView);
                                    installIntent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask | ActivityFlags.GrantWriteUriPermission);

                                    // The file is looked up in the parent activity's external
                                    // Downloads folder under the package name alone.
                                    string downloadedFilePath = System.IO.Path.Combine(_parent.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).AbsolutePath, Application.Context.PackageName);
                                    var file = new Java.IO.File(downloadedFilePath);

                                    Android.Net.Uri uri = FileProvider.GetUriForFile(context, "it.obteren.galvatia.fileprovider", file);

                                    installIntent.SetDataAndType(uri, "application/vnd.android.package-archive");
                                   

                                    _parent.StartActivity(installIntent);

                                    Toast.MakeText(ApplicationContext, $"{GalvaTia.LangRes.Global_InstallingApp} ...{GalvaTia.LangRes.Global_PleaseWait}.", ToastLength.Short).Show();
                                }
                                else
                                {
                                    Toast.MakeText(ApplicationContext, "Aggiorno Applicazione...Attendere", ToastLength.Short).Show();

                                    Java.IO.File mFile = new Java.IO.File(System.IO.Path.Combine(_parent.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).AbsolutePath, Application.Context.PackageName));

                                    if (mFile.Exists())
                                    {
                                        try
                                        {
                                            // pm install -r replaces the installed app and keeps
                                            // its data, and running it through su -c gives it root
                                            // rights, so no confirmation appears.
                                            string command = "pm install -r " + mFile.AbsolutePath;

                                            Process iProc = Runtime.GetRuntime().Exec(new string[] {
                                            "su", "-c", command}
                                            );
                                            // WaitFor blocks until the command exits, and a
                                            // nonzero exit code becomes an exception so that the
                                            // catch below shows the error toast.
                                            if (iProc.WaitFor() != 0)
                                                throw new System.Exception(command);

                                            Toast.MakeText(ApplicationContext, "App aggiornata con successo.", ToastLength.Short).Show();
                                        }
                                        catch (System.Exception e)
                                        {
                                            Toast.MakeText(ApplicationContext, $"{GalvaTia.LangRes.Global_Error} ...{GalvaTia.LangRes.Global_TryAgainLater}", ToastLength.Short).Show();
                                        }
                                    }
                                    else
                                    {
                                        Toast.MakeText(ApplicationContext, $"{GalvaTia.LangRes.Global_ErrorUpdate} ...{GalvaTia.LangRes.Global_TryAgainLater}.", ToastLength.Short).Show();
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (SHOWNOTE)
                            {
                                Toast.MakeText(ApplicationContext, $"OnReceive().ERR {(DownloadStatus)cursor.GetInt(columnIndex)}", ToastLength.Short).Show();
                            }
                        }
                    }
                    // Runs on both the found and not-found paths, but not when an exception is
                    // thrown earlier in the block.
                    cursor.Close();
                }
            }
            catch (System.Exception ex)
            {
                // Any exception is shown as a toast with its full text and is also reported
                // through App.TrackError.
                Toast.MakeText(ApplicationContext, $"{ex}", ToastLength.Short).Show();
                App.TrackError(ex);
            }

        }
    }
}
