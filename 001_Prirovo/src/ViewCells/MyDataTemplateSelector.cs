/*
 * Picks the incoming or outgoing message cell for each Message by comparing its sender with the
 * current user's id; both templates are built once in the constructor and reused.
 */
using Xamarin.Forms;

using Prirovo.Models;


namespace Prirovo.ViewCells
{
    public class MyDataTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate incomingDataTemplate;
        readonly DataTemplate outgoingDataTemplate;

        public MyDataTemplateSelector()
        {
            incomingDataTemplate = new DataTemplate(typeof(IncomingViewCell));
            outgoingDataTemplate = new DataTemplate(typeof(OutgoingViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var messageVm = item as Message;
            // Items that are not Message objects get no template.
            if (messageVm == null)
                return null;

            return messageVm.IsIncoming(GlobalUtility.myCurrentUser.userId) ? incomingDataTemplate : outgoingDataTemplate;
        }
    }
}
