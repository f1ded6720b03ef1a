using System;
using UnityEngine;
using UnityEngine.Events;

namespace TBEasyWebCam
{
        /// <summary>
        /// Type of Camera
        /// </summary>
        public enum CameraMode
        {
                /// <summary>
                /// Rear is 0, so a default CameraMode is Rear, not None.
                /// </summary>
                Rear,
                Front,
                None
        }

        /// <summary>
        /// Type of Orientation
        /// </summary>
        public enum CameraOrientation
        {
                /// <summary>
                /// Declared order fixes the values 0 to 3; reordering changes any stored numbers.
                /// </summary>
                LandscapeLeft,
                Portrait,
                LandscapeRight,
                PortraitUpsideDown
        }

        /// <summary>
        /// Type of Camera ResolutionMode
        /// </summary>
        public enum ResolutionMode : byte
        {
                /// <summary>
                /// Each mode is its own bit, 1 to 32; the byte base allows shifts only up to 1
                /// &lt;&lt; 7, since 256 does not fit.
                /// </summary>
                HD = 1 << 0,
                FullHD = 1 << 1,
                HighestResolution = 1 << 2,
                MediumResolution = 1 << 3,
                LowestResolution = 1 << 4,
                CustomResolution = 1 << 5
        }

        /// <summary>
        /// Type of Camera FocusMode
        /// </summary>
        public enum FocusMode
        {
                /// <summary>
                /// Off is 0 with no bit set; the other modes take 1, 2, 4 and 8.
                /// </summary>
                Off = 0,
                TapToFocus = 1 << 0,
                AutoFocus = 1 << 1,
                SoftFocus = 1 << 2,
                MacroFocus = 1 << 3
        }

        /// <summary>
        /// Type of Camera FlashMode
        /// </summary>
        public enum FlashMode
        {
                /// <summary>
                /// Auto is 0 and so the default value.
                /// </summary>
                Auto,
                On,
                Off
        }

        /// <summary>
        /// Type of Camera TorchMode
        /// </summary>
        public enum TorchMode
        {
                /// <summary>
                /// Camera Torch Off
                /// </summary>
                Off,
                /// <summary>
                /// Camera Torch On
                /// </summary>
                On,
        }

        namespace CallBack
        {
                /// <summary>
                ///		Delegate for the camera started notification.
                /// </summary>
                public delegate void EasyWebCamStartedDelegate();

                /// <summary>
                ///		Delegate for the camera stopped notification.
                /// </summary>
                public delegate void EasyWebCamStopedDelegate();

                /// <summary>
                ///		Delegate for the camera update notification.
                /// </summary>
                public delegate void EasyWebCamUpdateDelegate();
        }

        namespace Setting
        {
                /// <summary>
                ///	Camera Resolution mode enumerator class
                /// </summary>
                public enum ResolutionMode : byte
                {
                        /// <summary>
                        /// Same names and values as the outer ResolutionMode, but a separate type,
                        /// so converting between them needs a cast.
                        /// </summary>
                        HD = 1 << 0,
                        FullHD = 1 << 1,
                        HighestResolution = 1 << 2,
                        MediumResolution = 1 << 3,
                        LowestResolution = 1 << 4,
                        CustomResolution = 1 << 5
                }

                /// <summary>
                ///	Camera focus mode enumerator class
                /// </summary>
                public enum FocusMode
                {
                        Off = 0,
                        /// <summary>
                        /// Hex shift counts still give 1, 2, 4 and 8, matching the outer FocusMode.
                        /// </summary>
                        TapToFocus = 1 << 0x0,
                        AutoFocus = 1 << 0x1,
                        SoftFocus = 1 << 0x2,
                        MacroFocus = 1 << 0x3
                }

                /// <summary>
                /// Camera flash mode enumerator class
                /// </summary>
                public enum FlashMode
                {
                        /// <summary>
                        /// Same order as the outer FlashMode, so a cast keeps Auto, On and Off
                        /// aligned.
                        /// </summary>
                        Auto,
                        On, 
                        Off
                }

                /// <summary>
                /// Camera torch mode enumerator class
                /// </summary>
                public enum TorchMode
                {
                        /// <summary>
                        /// Camera Torch Off
                        /// </summary>
                        Off, 
                        /// <summary>
                        /// Camera Torch On
                        /// </summary>
                        On,
                }
        }
}
