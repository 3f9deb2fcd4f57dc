/*
 * Reads WhatsNewData and records an appVersionBuild string.
 */
using System;

namespace Gandalf
{
    public interface IWhatsNewRepository
    {

        WhatsNewData Get();

        void AddWhatsNewVersion(String appVersionBuild);

    }
}
