using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Security.Cryptography;
using SysDrawing = System.Drawing;


namespace telviVel {
	/// <summary>
	/// Interaction logic for MVPersonalize.xaml
	/// </summary>
	public partial class MVPersonalize : Toolbox.Dialog {
		/// <summary>
		/// No layout attribute here, yet C# structs default to sequential layout anyway; only the
		/// CharSet differs, staying at its Ansi default.
		/// </summary>
		public struct AUDIOMIX_SETTINGS {
			public double dMusic;
			public double dSoundtrack;
			public double dEffects;
			public double dVoiceover;
		};

		enum COPYRIGHT_EFFECT : int {
			TXTEFFECTS_STATIC		= 0,
			TXTEFFECTS_FADEINOUT	= 1,
			TXTEFFECTS_TICKERTAPE	= 2,
		};

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		struct COPYRIGHT_SETTINGS {
			public int				nEnabled;
			/// <summary>
			/// TEXT_INFO is embedded by value, so its three fields sit inline between nEnabled and
			/// nTextEffectType.
			/// </summary>
			public TEXT_INFO		txtInfo;
			public uint				nTextEffectType;
			/// <summary>
			/// Rect resolves to System.Windows.Rect, four doubles, because System.Drawing is
			/// reachable only through the SysDrawing alias.
			/// </summary>
			public Rect				rcTarget;
			public int				nUseBgColor;
			public uint				nBgColor;
			public double			dBgOpacity;
		};

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		struct DURATION_SETTINGS {
			public int				nDurSec;
			public uint				nDurType;
			public int				nPicMinSec;
		};

		delegate void LoadTCPreviewCtrlHostDelegate ();


		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		struct SOURCE_SETTINGS {
			public MVAISettings.VIDEO_SELECTION_DATA	videoSel;
			public int		nEnableVarVideoSpeed;
			public int		nEnableKenBurns;
			public int		nEnableZoomfit;
			public int		nFadeMusic;
			public uint		nVideoSeqType;
			public int		nNoRepeatOrDropPic;
			public int		nInterleavePic;
			public double	dblShuffle;
		};

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		struct TC_SETTINGS {
			public TEXT_INFO		txtInfo;
			public uint				nFontType;
			public uint				nBgType;
			public uint				nBgColor;
			public string			sBgImage;
			public int				nUseDefaultTE;
			public uint				nTextEffectType;
			public int				nEnabled;
		};

		enum TEXT_EFEECT : int {
			TXTEFFECTS_STYLEDEFAULT		= 0,
			TXTEFFECTS_BASIC			= 1,
			TXTEFFECTS_FADEINOUT		= 2,
			TXTEFFECTS_ZOOMINOUT		= 3,
			TXTEFFECTS_TYPEWRITER		= 4,
			TXTEFFECTS_ROLLING			= 5,
		};

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		struct TEXT_INFO {
			public string	sText;
			public uint		nFontColor;
			public string	sLogFont;
		};

		enum TEXT_TYPE : int {
			TEXT_CREDITS	= 0,
			TEXT_TITLE		= 1,
		};

		enum VO_RECORD_STATE : int {
			NULL				= 0,
			START				= 1,
			STARTING			= 2,
			RECORDING			= 3,
			STOP				= 4,
			STOPPING			= 5,
		};

		[StructLayout (LayoutKind.Sequential, CharSet = CharSet.Auto)]
		struct WATERMARK_SETTINGS {
			public string	sFile;
			public Rect		rcCrop;
			public Rect		rcTarget;
			public double	dOpacity;   //  0.0f to 1.0f
		};

		/// <summary>
		/// Registered once per type with a default of 4.0 / 3.0, about 1.333, which any instance
		/// reports until the property is set.
		/// </summary>
		static readonly DependencyProperty AspectRatioProperty =
			DependencyProperty.Register ("AspectRatio", typeof (double), typeof (MVPersonalize), new UIPropertyMetadata (4.0 / 3.0));
	}
}
