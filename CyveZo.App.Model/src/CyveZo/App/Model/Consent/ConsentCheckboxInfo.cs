/*
 * Describes one consent checkbox: HTML for its header, content and footer, whether it is required,
 * its nullable checked state, and its step state and index.
 */
namespace CyveZo.App.Model.Consent
{
    public class ConsentCheckboxInfo
    {
        public string Id { get; set; }
        public string HeaderHtml { get; set; }
        public string ContentHtml { get; set; }
        public string FooterHtml { get; set; }
        public bool IsRequired { get; set; }
        public bool? IsChecked { get; set; }
        public string Title { get; set; }
        public ConsentStepState StepState { get; set; }
        public int StepIndex { get; set; }
    }
}
