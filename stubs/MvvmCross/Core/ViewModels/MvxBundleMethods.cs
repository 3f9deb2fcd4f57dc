// Stand-in for MvvmCross 5.1 (not served): calls a view model's Init/ReloadState methods from a bundle.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Core.Platform;

namespace MvvmCross.Core.ViewModels
{
    internal static class MvxBundleMethods
    {
        /// <summary>
        /// Every public instance method of that name is called (the one taking the bundle itself
        /// excepted; of methods with the same parameters, the most derived): a parameter of simple
        /// type gets the entry of its name, a parameter of a class type an object filled from the
        /// entries; a missing entry gives the parameter's default.
        /// </summary>
        public static void CallBundleMethods(this IMvxViewModel viewModel, string methodName, IMvxBundle bundle)
        {
            var data = bundle?.Data ?? new Dictionary<string, string>();
            var methods = viewModel.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == methodName && !m.IsGenericMethodDefinition)
                .Where(m => !m.GetParameters().Any(p => p.ParameterType == typeof(IMvxBundle)))
                .GroupBy(m => string.Join(",", m.GetParameters().Select(p => p.ParameterType.FullName)))
                .Select(g => g.OrderByDescending(m => Depth(m.DeclaringType)).First());
            foreach (var method in methods)
            {
                var arguments = method.GetParameters()
                    .Select(p => data.Read(p.ParameterType, p.Name, Default(p)))
                    .ToArray();
                method.Invoke(viewModel, arguments);
            }
        }

        private static object Default(ParameterInfo parameter)
        {
            if (parameter.HasDefaultValue)
            {
                return parameter.DefaultValue;
            }
            return parameter.ParameterType.IsValueType ? System.Activator.CreateInstance(parameter.ParameterType) : null;
        }

        private static int Depth(System.Type type)
        {
            var depth = 0;
            for (; type != null; type = type.BaseType)
            {
                depth++;
            }
            return depth;
        }
    }
}
