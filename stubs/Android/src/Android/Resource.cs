// Stand-in for Mono.Android (not served): Android.Resource, the ids of the platform's own resources.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int StateEnabled = 16842910;

            public const int StateChecked = 16842912;

            public const int StateSelected = 16842913;

            public const int StatePressed = 16842919;

            public const int StateEmpty = 16842921;
        }

        public sealed class Id
        {
            public const int Background = 16908288;

            public const int Content = 16908290;

            public const int Icon1 = 16908295;

            public const int Icon2 = 16908296;

            public const int Text1 = 16908308;

            public const int Text2 = 16908309;
        }

        public sealed class Style
        {
            public const int ThemeBlackNoTitleBar = 16973833;

            public const int ThemeTranslucentNoTitleBar = 16973840;
        }
    }
}
