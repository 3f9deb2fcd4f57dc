// Stand-in for MvvmCross 5.1 (not served): the owner of bindings and the fluent binding set.
namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContextOwner
    {
    }

    /// <summary>
    /// Applies the bindings described on it. Describing bindings (Bind/For/To) comes with the
    /// Android views, the only callers that describe any; until then a set holds none.
    /// </summary>
    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource>
        where TOwningTarget : class, IMvxBindingContextOwner
    {
        public MvxFluentBindingDescriptionSet(TOwningTarget bindingContextOwner)
        {
            BindingContextOwner = bindingContextOwner;
        }

        protected TOwningTarget BindingContextOwner { get; }

        public void Apply()
        {
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget target)
            where TTarget : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TTarget, TSource>(target);
        }
    }
}
