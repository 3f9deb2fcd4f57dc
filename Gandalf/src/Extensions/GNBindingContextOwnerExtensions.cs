/*
 * Creates a fluent binding set for the target, lets the caller add bindings to it and then applies
 * it, so callers never call Apply themselves.
 */
using System;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Extensions
{
    public static class GNBindingContextOwnerExtensions
	{
	        public static void SetupBindingsAndApply<TTarget, TSource>(this TTarget target, Action<MvxFluentBindingDescriptionSet<TTarget, TSource>> setupBindings)
	        where TTarget : class, IMvxBindingContextOwner
	        {
	            var bindingSet = target.CreateBindingSet<TTarget, TSource>();
	            setupBindings(bindingSet);
	            bindingSet.Apply();
	        }
	}
}
