// Stand-in for MvvmCross 5.1 (not served): the binding layer with Android's own bindings.
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Binding.Droid.Target;
using MvvmCross.Binding.Droid.Views;

namespace MvvmCross.Binding.Droid
{
    /// <summary>
    /// Views get "Visible" and "Hidden", compound buttons "Checked"; a binding that names no
    /// property binds a text view's Text, a compound button's Checked and a list's ItemsSource.
    /// Any other name binds the view's property or event of that name.
    /// </summary>
    public class MvxAndroidBindingBuilder : MvxBindingBuilder
    {
        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            base.FillTargetFactories(registry);
            registry.RegisterFactory(new MvxCustomBindingFactory<View>("Click", view => new MvxViewClickBinding(view)));
            registry.RegisterFactory(new MvxCustomBindingFactory<View>("Visible", view => new MvxViewVisibleBinding(view)));
            registry.RegisterFactory(new MvxCustomBindingFactory<View>("Hidden", view => new MvxViewVisibleBinding(view, true)));
            registry.RegisterFactory(new MvxCustomBindingFactory<CompoundButton>("Checked", button => new MvxCompoundButtonCheckedTargetBinding(button)));
        }

        protected override void FillDefaultBindingNames(IMvxBindingNameRegistry registry)
        {
            base.FillDefaultBindingNames(registry);
            registry.AddOrOverwrite(typeof(TextView), "Text");
            registry.AddOrOverwrite(typeof(CompoundButton), "Checked");
            registry.AddOrOverwrite(typeof(MvxListView), "ItemsSource");
            registry.AddOrOverwrite(typeof(MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView), "ItemsSource");
        }
    }

    /// <summary>
    /// Names of Android bindings for fluent bindings: For(v => v.BindVisible()).
    /// </summary>
    public static class MvxAndroidPropertyBindingExtensions
    {
        public static string BindVisible(this View view) => "Visible";

        public static string BindHidden(this View view) => "Hidden";

        public static string BindClick(this View view) => "Click";
    }
}
