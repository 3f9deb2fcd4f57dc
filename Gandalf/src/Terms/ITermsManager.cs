/*
 * Accept and decline calls go with the TermsAccepted and TermsDeclined events. Queries report
 * acceptance and whether updates must show, and the terms come back as StringsIds.
 */
using System;
using Gandalf.Classes;

namespace Gandalf.Terms
{
    public interface ITermsManager
    {
        void AcceptTerms();

        void DeclineTerms();

        bool IsTermsAccepted();

        bool MustShowUpdates();

        StringsIds GetTermsAsHtml();

        StringsIds GetTermsUpdatesAsHtml();

        event EventHandler TermsAccepted;
        event EventHandler TermsDeclined;
    }
}
