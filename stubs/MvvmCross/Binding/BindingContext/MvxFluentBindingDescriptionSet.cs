// Stand-in for MvvmCross 5.1 (not served): bindings described in code and applied together.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using MvvmCross.Binding.Bindings;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Binding.BindingContext
{
    /// <summary>
    /// Collects binding descriptions for views of the owner; Apply makes each binding against the
    /// owner's current data context and registers it with the owner's binding context.
    /// </summary>
    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource>
        where TOwningTarget : class, IMvxBindingContextOwner
    {
        private readonly List<IMvxApplicable> _descriptions = new List<IMvxApplicable>();

        public MvxFluentBindingDescriptionSet(TOwningTarget bindingContextOwner)
        {
            BindingContextOwner = bindingContextOwner;
        }

        protected TOwningTarget BindingContextOwner { get; }

        /// <summary>
        /// A binding of the owner itself.
        /// </summary>
        public MvxFluentBindingDescription<TOwningTarget, TSource> Bind()
        {
            return Bind(BindingContextOwner);
        }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget)
            where TChildTarget : class
        {
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>(BindingContextOwner, childTarget);
            _descriptions.Add(description);
            return description;
        }

        public void Apply()
        {
            foreach (var description in _descriptions)
            {
                description.Apply();
            }
            _descriptions.Clear();
        }
    }

    internal interface IMvxApplicable
    {
        void Apply();
    }

    /// <summary>
    /// What a fluent binding describes, and how it is made against the owner's data context.
    /// </summary>
    public abstract class MvxBaseFluentBindingDescription<TTarget>
        where TTarget : class
    {
        private readonly IMvxBindingContextOwner _owner;

        private bool _applied;

        internal MvxBaseFluentBindingDescription(IMvxBindingContextOwner owner, TTarget target)
        {
            _owner = owner;
            Target = target;
        }

        protected TTarget Target { get; }

        protected MvxBindingDescription Description { get; } = new MvxBindingDescription();

        /// <summary>
        /// The view property of a property path (v => v.Text), or of a call that names a custom
        /// binding (v => v.BindVisible()), which is made on the bound view.
        /// </summary>
        protected string TargetNameOf(Expression<Func<TTarget, object>> targetProperty)
        {
            var body = Unwrap(targetProperty.Body);
            return body is MethodCallExpression ? (string)targetProperty.Compile()(Target) : PathOf(body, targetProperty);
        }

        /// <summary>
        /// "A.B" for x => x.A.B, "A[0].B" for x => x.A[0].B; empty for x => x.
        /// </summary>
        protected static string PathOf(LambdaExpression lambda)
        {
            var body = Unwrap(lambda.Body);
            return PathOf(body, lambda);
        }

        /// <summary>
        /// The converter registered under the name; an unknown name leaves the binding without one.
        /// </summary>
        protected static IMvxValueConverter ConverterNamed(string converterName)
        {
            IMvxValueConverter converter = null;
            if (Mvx.TryResolve(out IMvxValueConverterLookup lookup))
            {
                converter = lookup.Find(converterName);
            }
            if (converter == null)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "No value converter named {0}", converterName);
            }
            return converter;
        }

        /// <summary>
        /// A binding that names no view property binds the view type's default one. A description
        /// is applied once: one applied on its own is not applied again with its set.
        /// </summary>
        protected void ApplyDescription()
        {
            if (_applied)
            {
                return;
            }
            _applied = true;
            if (Description.TargetName == null && Mvx.TryResolve(out IMvxBindingNameLookup names))
            {
                Description.TargetName = names.DefaultFor(Target?.GetType() ?? typeof(TTarget));
            }
            var context = _owner.BindingContext;
            context.RegisterBinding(Target, new MvxFullBinding(Target, Description, context.DataContext));
        }

        private static Expression Unwrap(Expression body)
        {
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            {
                body = unary.Operand;
            }
            return body;
        }

        private static string PathOf(Expression body, LambdaExpression lambda)
        {
            var names = new List<string>();
            while (body is MemberExpression || (body is MethodCallExpression call && call.Method.Name == "get_Item" && call.Arguments.Count == 1 && call.Arguments[0] is ConstantExpression))
            {
                if (body is MemberExpression member)
                {
                    names.Insert(0, member.Member.Name);
                    body = Unwrap(member.Expression);
                }
                else
                {
                    var item = (MethodCallExpression)body;
                    names.Insert(0, "[" + ((ConstantExpression)item.Arguments[0]).Value + "]");
                    body = Unwrap(item.Object);
                }
            }
            if (body != lambda.Parameters[0])
            {
                throw new ArgumentException("Binding expression must be a property path: " + lambda);
            }
            return string.Join(".", names).Replace(".[", "[");
        }
    }

    /// <summary>
    /// One binding of a view to the owner's data context, applied on its own.
    /// </summary>
    public class MvxFluentBindingDescription<TTarget> : MvxBaseFluentBindingDescription<TTarget>
        where TTarget : class
    {
        internal MvxFluentBindingDescription(IMvxBindingContextOwner owner, TTarget target)
            : base(owner, target)
        {
        }

        public MvxFluentBindingDescription<TTarget> For(string targetPropertyName)
        {
            Description.TargetName = targetPropertyName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget> For(Expression<Func<TTarget, object>> targetProperty)
        {
            return For(TargetNameOf(targetProperty));
        }

        public MvxFluentBindingDescription<TTarget> To<TSource>(Expression<Func<TSource, object>> sourceProperty)
        {
            Description.SourcePath = PathOf(sourceProperty);
            return this;
        }

        public void Apply()
        {
            ApplyDescription();
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource> : MvxBaseFluentBindingDescription<TTarget>, IMvxApplicable
        where TTarget : class
    {
        internal MvxFluentBindingDescription(IMvxBindingContextOwner owner, TTarget target)
            : base(owner, target)
        {
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetPropertyName)
        {
            Description.TargetName = targetPropertyName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
        {
            return For(TargetNameOf(targetProperty));
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(string sourcePropertyPath)
        {
            Description.SourcePath = sourcePropertyPath;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            return To(PathOf(sourceProperty));
        }

        public MvxFluentBindingDescription<TTarget, TSource> To<TOtherSource>(Expression<Func<TOtherSource, object>> sourceProperty)
        {
            return To(PathOf(sourceProperty));
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneWay() => Mode(MvxBindingMode.OneWay);

        public MvxFluentBindingDescription<TTarget, TSource> TwoWay() => Mode(MvxBindingMode.TwoWay);

        public MvxFluentBindingDescription<TTarget, TSource> Mode(MvxBindingMode mode)
        {
            Description.Mode = mode;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(string converterName, object converterParameter = null)
        {
            return WithConversion(ConverterNamed(converterName), converterParameter);
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(IMvxValueConverter converter, object converterParameter = null)
        {
            Description.Converter = converter;
            Description.ConverterParameter = converterParameter;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion<TValueConverter>(object converterParameter = null)
            where TValueConverter : IMvxValueConverter, new()
        {
            return WithConversion(new TValueConverter(), converterParameter);
        }

        public void Apply()
        {
            ApplyDescription();
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget target)
            where TTarget : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TTarget, TSource>(target);
        }

        /// <summary>
        /// For a base class binding itself as its derived type (this.CreateBindingSet&lt;TDerived, TViewModel&gt;()).
        /// </summary>
        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this IMvxBindingContextOwner owner)
            where TTarget : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TTarget, TSource>((TTarget)owner);
        }

        /// <summary>
        /// Gives the owner a plain binding context when it has none.
        /// </summary>
        public static void CreateBindingContext(this IMvxBindingContextOwner owner)
        {
            if (owner.BindingContext == null)
            {
                owner.BindingContext = new MvxBindingContext();
            }
        }

        /// <summary>
        /// A binding of the owner itself.
        /// </summary>
        public static MvxFluentBindingDescription<TTarget> CreateBinding<TTarget>(this TTarget owner)
            where TTarget : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescription<TTarget>(owner, owner);
        }

        /// <summary>
        /// A binding of a view to the owner's data context.
        /// </summary>
        public static MvxFluentBindingDescription<TTarget> CreateBinding<TTarget>(this IMvxBindingContextOwner owner, TTarget target)
            where TTarget : class
        {
            return new MvxFluentBindingDescription<TTarget>(owner, target);
        }

        public static void DelayBind(this IMvxBindingContextOwner owner, Action action)
        {
            owner.BindingContext.DelayBind(action);
        }

        public static void ClearAllBindings(this IMvxBindingContextOwner owner)
        {
            owner.BindingContext.ClearAllBindings();
        }
    }
}
