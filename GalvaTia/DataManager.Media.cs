/*
 * Captures, shows and deletes parcel photos, keeping each PackingViewModel's PhotoPath and
 * ComMediaState in step with the files in App.MediaFolder. Both capture methods first check camera
 * permission and then take a JPEG bounded to 800 pixels into the media folder. They delete the
 * parcel's earlier photo file, point the parcel at the new file, mark its media TOSEND and persist
 * the list with SaveBk before returning the photo stream. DeleteAllMedia clears every parcel's
 * link and saves before it recreates the folder. Failures are reported through App.TrackError and
 * end in null or no action.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using GalvaTia.Helpers;
using GalvaTia.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalvaTia
{
    public partial class DataManager
    {
        /// <summary>
        /// Counts the files the platform file service lists in App.MediaFolder. A null list gives 0
        /// and any exception gives -1, so callers can tell a failure from an empty folder.
        /// </summary>
        public static int FilesInMediaFolder
        {
            get
            {
                try
                {
                    return DependencyService.Get<IFileManager>().GetMediaFiles(App.MediaFolder)?.Count ?? 0;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        #region Data Media
        public async Task<Stream> TakePhoto(PackingViewModel pk, string codConsegna, string codCliente)
        {
            try
            {
                if (!await DevicePermissions.CheckCamera())
                    return null;

                // This name reaches the server: SendingMediaLoop uploads the photo under the
                // file-name part of its stored path, and SendingPackLoop reports that name as
                // NomeFoto.
                string fileName = $"{ codConsegna }_{ codCliente }_{ DateTimeExtensions.Now() }.jpg";

                var mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = App.MediaFolder,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    Name = fileName,
                    SaveToAlbum = false,
                    MaxWidthHeight = 800,
                    CompressionQuality = 70,
                });
                // A null result leaves the parcel untouched and the method returns null.
                if (mediaFile != null)
                {
                    // The previous photo file is removed before the parcel is re-pointed, so
                    // retaking a photo does not leave the old file behind.
                    if (!string.IsNullOrWhiteSpace(pk.PhotoPath) && File.Exists(pk.PhotoPath))
                    {
                        File.Delete(pk.PhotoPath);
                        pk.PhotoPath = null;
                    }
                    // The stream is obtained before the media file is disposed and is handed to
                    // the caller.
                    var stream = mediaFile.GetStream();
                    pk.PhotoPath = mediaFile.Path;
                    // TOSEND queues the photo for SendingMediaLoop, and SaveBk persists the new
                    // path and state at once.
                    pk.ComMediaState = EN_COM_STATE.TOSEND;

                    SaveBk();
                    mediaFile.Dispose();
                    return stream;
                }
                return null;
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
                return null;
            }
        }

        public async Task<Stream> TakeDeliveryPhoto(string codConsegna, DeliveryClientViewModel delivery)
        {
            try
            {
                if (!await DevicePermissions.CheckCamera())
                    return null;

                string fileName = $"{ codConsegna }_{ delivery.Client.CodiceCliente }_{ DateTimeExtensions.Now() }.jpg";

                var mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = App.MediaFolder,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    Name = fileName,
                    SaveToAlbum = false,
                    MaxWidthHeight = 800,
                    CompressionQuality = 70,
                });
                // The delivery photo is linked only to the first parcel of the delivery. A
                // delivery with no parcels returns null without linking the captured file to
                // anything.
                if (mediaFile != null && delivery.PackingList != null && delivery.PackingList.Count > 0)
                {
                    // SendingPackLoop reads the photo name from this same first parcel and sends
                    // it with the confirmation of every parcel of the delivery.
                    var pk = delivery.PackingList[0]; //prendo il primo collo della consegna

                    if (!string.IsNullOrWhiteSpace(pk.PhotoPath) && File.Exists(pk.PhotoPath))
                    {
                        File.Delete(pk.PhotoPath);
                    }
                    pk.PhotoPath = mediaFile.Path;
                    pk.ComMediaState = EN_COM_STATE.TOSEND;
                    var stream = mediaFile.GetStream();

                    SaveBk();
                    mediaFile.Dispose();
                    return stream;
                }
                return null;
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns an image only when the parcel has a path set and the file still exists;
        /// otherwise it returns null.
        /// </summary>
        public ImageSource GetPhoto(PackingViewModel pk)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(pk.PhotoPath))
                    return null;

                var photoPath = pk.PhotoPath;
                if (File.Exists(photoPath))
                {
                    return ImageSource.FromFile(photoPath);
                }
                return null;
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
                return null;
            }
        }

        public void DeletePhoto(string codCollo)
        {
            if (string.IsNullOrWhiteSpace(codCollo)) return;
            // GetPacking searches only the current delivery group. A code from another group, or
            // no selected group, gives null, and the overload then throws on pk.PhotoPath and
            // reports the exception.
            var pk = GetPacking(codCollo);
            DeletePhoto(pk);
        }

        //cancella la foto di un codice collo
        public void DeletePhoto(PackingViewModel pk)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(pk.PhotoPath))
                    return;

                var photoPath = pk.PhotoPath;
                // The path is cleared before the file check, so a parcel whose file is already
                // missing still loses its link in memory.
                pk.PhotoPath = null;
                if (File.Exists(photoPath))
                {
                    DependencyService.Get<IFileManager>().DeleteFile(photoPath);
                    SaveBk();
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }
        //cancella tutti i file della media folder
        public void DeleteAllMedia()
        {
            try
            {
                #region Delete file link from datamanager

                // Links are cleared and saved before the folder is recreated, so a failure while
                // recreating leaves no parcel pointing at the old files.
                if (DeliveryGroupList != null)
                {
                    foreach (var d in DeliveryGroupList)
                    {
                        if (d.Deliveries != null)
                        {
                            foreach (var delivery in d.Deliveries)
                            {
                                if (delivery.PackingList != null)
                                {
                                    foreach (var pack in delivery.PackingList)
                                    {
                                        pack.PhotoPath = null;
                                        pack.ComMediaState = EN_COM_STATE.NULL;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
                SaveBk();
                DependencyService.Get<IFileManager>().RecreateMediaFolder(App.MediaFolder, 0);

            }
            catch (Exception ex)
            {
                App.TrackError(ex);
            }
        }

        #endregion
    }
}
