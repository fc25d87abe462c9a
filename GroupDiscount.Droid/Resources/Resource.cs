// Stands in for Resource.designer.cs, the class the Android build generates from Resources/ (one id
// per drawable in Resources/drawable, numbered as aapt numbers them).
namespace GroupDiscount.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int attractionsPane = 0x7f020000;
            public const int background_image = 0x7f020001;
            public const int filterIcon = 0x7f020002;
            public const int groupsPane = 0x7f020003;
            public const int icon = 0x7f020004;
            public const int logo = 0x7f020005;
            public const int notification_template_icon_bg = 0x7f020006;
            public const int profilePane = 0x7f020007;
        }
    }
}
