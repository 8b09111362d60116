#pragma warning disable 1591
// Kept by hand, as the Android build would generate it from the files in Resources/.

namespace MellaTec.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int icon = 0x7f020000;
        }

        public partial class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }

        public partial class Raw
        {
            public const int confirm_button = 0x7f050000;
            public const int default_button = 0x7f050001;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f040000;
            public const int MyTheme_Splash = 0x7f040001;
        }
    }
}
