/*
 * Lazily maps each program to an AppProgramDataModel, keeping its native environment id and its
 * index narrowed to short.
 */
using System;
using System.Collections.Generic;
using Model;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Common;

namespace Cloud.Extensions
{
    internal static class IProgramExtensions
    {
        public static IEnumerable<AppProgramDataModel> ToAppPrograms(this IEnumerable<IProgram> programs)
        {
            // Because this is an iterator, the null check runs only when enumeration starts; a
            // null sequence yields no items.
            if (programs != null)
            {
                foreach (IProgram program in programs)
                {
                    yield return new AppProgramDataModel()
                    {
                        ProgramEnvironmentId = program.NativeEnvironmentId,
                        ProgramIndex = (short)program.Index
                    };
                }
            }
        }

    }
}
