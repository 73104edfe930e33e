/*
 * Abstract base for a registration tab that holds one photo. It shows an image view and four
 * buttons: take a photo, pick from the gallery, rotate, and remove. Subclasses supply the title,
 * encoding parameters and the PhotoData storage, which is a JPEG Base64 string. Every change is
 * written to PhotoData immediately, so RegistrationDataSave does nothing. Camera and gallery
 * requests are started on the host activity, and their results return through OnActivityResult,
 * which encodes the image, stores it and redraws. The camera writes to a temporary file exposed
 * through FileProvider, which is deleted after the result, on leaving the tab, or on destroy.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Java.Lang;
using BradeLin.Platform;
using BradeLin.UI;
using WelviRex;
using WelviRex.Xchg;
using NorviVik;
using Uri = Android.Net.Uri;

namespace BradeLin.Registration
{
    /// <summary>
    /// Вкладка регистрации для работы с фотографией.
    /// </summary>
    public abstract class RegistrationInnerPhotoView : RegistrationInnerView
    {
        /// <summary>
        /// The request codes tell the two result paths apart. Both handlers are called for every
        /// result, and each one ignores codes that are not its own.
        /// </summary>
        private const int _requestCodeCamera = 100;
        private const int _requestCodeGallery = 101;
        private readonly Button _btnRemovePhoto;
        private readonly Button _btnRotatePhoto;
        private readonly Button _btnSelectPhoto;
        private readonly Button _btnTakePhoto;
        private readonly UIImageView _imageView;
        protected readonly UILinearLayout _view;
        /// <summary>
        /// The temporary camera file. It is set by TakeAPhoto and cleared by ImageFileDispose.
        /// </summary>
        private Java.IO.File _imageFile;
        /// <summary>
        /// The host activity. It is set to null in OnDestroy.
        /// </summary>
        protected ActivityRegistration _mainView;

        protected RegistrationInnerPhotoView(ActivityRegistration mainView)
        {
            _mainView = mainView;

            UILinearLayout panelMain = new UILinearLayout(mainView, UIConstants.WrapContent);
            panelMain.SetGravity(GravityFlags.Bottom);

            // заголовок фотографии
            if (SubtitleResourceId >= 0)
            {
                UIGroupHeader editSubtitle = new UIGroupHeader(mainView, SubtitleResourceId);
                panelMain.AddView(editSubtitle);
            }

            // панель только для фотографии
            int width = _mainView.CurrentOrientation == global::Android.Content.Res.Orientation.Portrait
                    ? UIActivity.WorkWidthPX * 3 / 4
                    : UIActivity.WorkHeightPX * 3 / 4
                ;
            _imageView = new UIImageView(mainView, width, UIConstants.MatchParent);
            panelMain.AddView(_imageView);

            // панель с кнопками для работы
            UILinearLayout panelButtons = new UILinearLayout(mainView, UIConstants.MatchParent);
            panelButtons.SetGravity(GravityFlags.Bottom);
            _btnTakePhoto = new UIButton(mainView, Resource.String.RegistrationTakePhoto, TakeAPhoto);
            panelButtons.AddView(_btnTakePhoto);
            _btnSelectPhoto = new UIButton(mainView, Resource.String.RegistrationSelectPhotoFromGallery,
                SelectPhotoFromGallery);
            panelButtons.AddView(_btnSelectPhoto);
            _btnRotatePhoto =
                new UIButton(mainView, Resource.String.RegistrationRotatePhoto, RotatePhoto);
            panelButtons.AddView(_btnRotatePhoto);
            _btnRemovePhoto =
                new UIButton(mainView, Resource.String.RegistrationRemovePhoto, RemovePhoto);
            panelButtons.AddView(_btnRemovePhoto);
            panelMain.AddView(panelButtons);

            // добавление прокурутки
            UIScrollView panelParent = new UIScrollView(mainView, UIConstants.MatchParent);
            panelParent.AddView(panelMain);

            // собственно окно
            _view = new UILinearLayout(mainView, UIConstants.WrapContent, UIConstants.MatchParent) { };
            _view.AddView(panelParent);
        }

        /// <summary>
        /// Возвращает представление.
        /// </summary>
        public override View View => _view;

        /// <summary>
        /// This is read inside the base constructor, so an override runs before the derived
        /// constructor body and must not rely on fields set there. Any negative value hides the
        /// subtitle.
        /// </summary>
        protected virtual int SubtitleResourceId => -1;

        public override string Title => _view.Resources.GetString(TitleResourceId);

        protected abstract int TitleResourceId { get; }
        protected abstract PhotoParams PhotoParameters { get; }

        protected abstract string PhotoData { get; set; }

        /// <summary>
        /// Обработчик нажатия на кнопку фотографии.
        /// </summary>
        private void TakeAPhoto(object sender, EventArgs eventArgs)
        {
            try
            {
                // папка хранения
                string directory = NorviVik.Platform.AppImagesFolder;

                // создание файла
                _imageFile = new Java.IO.File(directory, "BradeLinPhoto.jpg");

                // получаем пути к файлу
                Uri outputFileUri = FileProvider.GetUriForFile(Application.Context,
                    NorviVik.Platform.AppPackageName + ".fileprovider", _imageFile);

                using (Intent intent = new Intent(MediaStore.ActionImageCapture))
                {
                    // Read and write access to the content URI is granted to every app that can
                    // handle the capture intent, because the camera app writes into a file it does
                    // not own.
                    IList<ResolveInfo> resInfoList = Application.Context.PackageManager.QueryIntentActivities(intent,
                        PackageInfoFlags.MatchDefaultOnly);
                    foreach (ResolveInfo resolveInfo in resInfoList)
                    {
                        string packageName = resolveInfo.ActivityInfo.PackageName;
                        Application.Context.GrantUriPermission(packageName, outputFileUri,
                            ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                    }

                    // вызов приложения фото
                    _mainView.StartActivityForResult(intent.PutExtra(MediaStore.ExtraOutput, outputFileUri),
                        _requestCodeCamera);
                }
            }
            catch
            {
                // Any failure here only shows the camera message. _imageFile may stay set until a
                // later ImageFileDispose.
                Global.I?.SetStatusAndShowMessage(Resource.String.MsgRegistrationProblemWithCamera, true);
            }
        }

        /// <summary>
        /// Выбор старой фотографии из галлереи.
        /// </summary>
        private void SelectPhotoFromGallery(object sender, EventArgs eventArgs)
        {
            // Any app that supplies image content can be picked through a titled chooser.
            using (Intent intent = new Intent(Intent.ActionGetContent).SetType("image/*"))
            {
                _mainView.StartActivityForResult(Intent.CreateChooser(intent,
                        ((Context)_mainView).Resources.GetString(Resource.String.MsgRegistrationSelectPhotoFromGallery)),
                    _requestCodeGallery);
            }
        }

        /// <summary>
        /// Поворачивает фотографию.
        /// </summary>
        private void RotatePhoto(object sender, EventArgs eventArgs)
        {
            // The rotation uses the bitmap currently shown, not PhotoData. Each press turns it 90
            // degrees and re-encodes it with PhotoParameters, so repeated rotations compress the
            // JPEG again each time.
            Bitmap bitmap = ((BitmapDrawable)_imageView?.Drawable)?.Bitmap;
            if (bitmap == null)
                return;
            bitmap = BitmapHelper.RotateBitmap(bitmap, 90);
            _imageView.SetImageBitmap(bitmap);
            PhotoData = BitmapHelper.GetJpegBase64(bitmap, PhotoParameters);
            bitmap.Dispose();
        }

        /// <summary>
        /// Удаляет фотографию.
        /// </summary>
        private void RemovePhoto(object sender, EventArgs eventArgs) => UIDialogYesNo.Show(Resource.String.MsgCommonReally, (s, a) =>
                                                                             {
                                                                                 // PhotoData is cleared only after the user confirms.
                                                                                 // SetupImage then redraws and disables rotate and
                                                                                 // remove.
                                                                                 PhotoData = null;
                                                                                 SetupImage();
                                                                             }
            );

        /// <summary>
        /// Возвращает истину, если информация на вкладке корректна.
        /// </summary>
        public override bool CanRegister(out View focusTo)
        {
            // The photo is optional, so this tab never blocks registration.
            focusTo = null;
            return true;
        }

        /// <summary>
        /// Устанавливает доступность элементов управления.
        /// </summary>
        public override void SetEnabled(bool enabled)
        {
            // Rotate and remove need a photo to be present. Taking a photo also needs the platform
            // to report that it can take pictures.
            bool dataIsPresent = !string.IsNullOrWhiteSpace(PhotoData);
            _btnTakePhoto.Enabled = enabled && NorviVik.Platform.CanTakePicture;
            _btnSelectPhoto.Enabled = enabled;
            _btnRotatePhoto.Enabled = enabled && dataIsPresent;
            _btnRemovePhoto.Enabled = enabled && dataIsPresent;
        }

        /// <summary>
        /// Сохраняет данные с вкладки в данных регистрации.
        /// </summary>
        public override void RegistrationDataSave(DataDriverRegistration data)
        {
            // изменения фото сделаны в момент создания фотографии
        }

        public override void OnResume()
        {
            base.OnResume();

            // обработка фотографии, сделанной ранее
            SetupImage();
        }

        public override void OnPause()
        {
            // сохранение картинки в памяти или на диске не требуется за неимением размера на диске

            // очищаем представления и память
            _imageView.Clear();

            base.OnPause();
        }

        public override void OnDestroy()
        {
            // удаление временного файла при переходе на вкладку
            ImageFileDispose();

            _mainView = null;
            base.OnDestroy();
        }

        public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Both handlers receive every result and filter by request code themselves.
            OnActivityResultCamera(requestCode, resultCode, data);

            OnActivityResultGallery(requestCode, resultCode, data);
        }

        private void OnActivityResultCamera(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != _requestCodeCamera)
                return;

            // A cancelled capture deletes the temporary file and leaves PhotoData unchanged.
            if (resultCode != Result.Ok)
            {
                ImageFileDispose();
                return;
            }

            try
            {
                // If encoding throws, PhotoData keeps its previous value and only the message is
                // shown.
                PhotoData = BitmapHelper.GetJpegBase64(_imageFile.Path, PhotoParameters);
                SetupImage();
            }
            catch
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.MsgRegistrationProblemWithCamera, true);
            }

            // The temporary file is deleted whether or not encoding succeeded.
            ImageFileDispose();
            _imageView.RequestFocus();
        }

        private void OnActivityResultGallery(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != _requestCodeGallery)
                return;

            if (resultCode != Result.Ok)
                return;

            try
            {
                // data.Data is the chosen image's URI. A missing result intent also ends up in the
                // catch below.
                PhotoData = BitmapHelper.GetJpegBase64(_mainView, data.Data, PhotoParameters);
                SetupImage();
            }
            catch
            {
                Global.I?.SetStatusAndShowMessage(Resource.String.MsgRegistrationProblemWithGallery, true);
            }

            _imageView.RequestFocus();
        }

        /// <summary>
        /// Selecting this tab rebuilds the image from PhotoData.
        /// </summary>
        public override void PageSelected() => SetupImage();

        /// <summary>
        /// Активируется, когда выбирают другую вкладку.
        /// </summary>
        public override void OtherPageSelected()
        {
            base.OtherPageSelected();

            // удаление временного файла при переходе на вкладку
            ImageFileDispose();

            // очищаем представления и память
            _imageView?.Clear();
        }

        /// <summary>
        /// Перерисовка представления.
        /// </summary>
        private void SetupImage()
        {
            // Only the current tab draws its image, so tabs that are not showing keep their views
            // cleared.
            if (_mainView.CurrentPage != this)
                return;

            // Data the image view cannot display is discarded, so undecodable photo data does not
            // stay in the registration data.
            if (!_imageView.SetImageJPGBase64(PhotoData))
                PhotoData = null;

            // Button states are recomputed from the current PhotoData. This enables the tab's
            // controls even after an earlier SetEnabled(false).
            SetEnabled(true);
        }

        /// <summary>
        /// Удаление временного файла.
        /// </summary>
        private void ImageFileDispose()
        {
            // A failed delete is ignored. The handle is still disposed and the field cleared, so
            // the next capture starts fresh.
            if (_imageFile != null)
            {
                try
                {
                    _imageFile.Delete();
                }
                catch
                {
                    // ну никак не получается привести в порядок, если файл был открыт другим процессом
                }

                _imageFile.Dispose();
                _imageFile = null;
            }
        }
    }
}
