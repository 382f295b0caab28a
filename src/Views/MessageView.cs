/*
 * Shows one or more messages in a modal window: on load it picks a header color and icon, renders
 * the messages to HTML and sends them to the page with this view's unique id. Closing marks every
 * shown message as viewed before the window closes.
 */
using CommonLibrary.Exceptions;
using CommonLibrary.Thread;
using DSWebAppFramework.Common;
using DSWebAppFramework.Win.Controllers;
using GroundSchool.Core;
using GroundSchool.Core.Extensions;
using GroundSchool.Core.Ralrevia;
using GroundSchool.Core.Unlock;
using GroundSchool.Core.ViewModels;
using System.Collections.Generic;
using System.Windows;
using System.Linq;

namespace GroundSchool.Views
{
    public class MessageView : DSView
    {
        private readonly IEnumerable<MessageViewModel> messages;
        private bool isAllMessages;
        

        public MessageView(IDSWindowController viewManager, IEnumerable<MessageViewModel> messages, bool isAllMessages = false) : base(viewManager) 
        {
            this.messages = messages;
            this.isAllMessages = isAllMessages;
        }

        public void MessageView_Loaded()
        {
            string messageHeaderColor, notificationIcon;

            // The all-messages list and any batch of more than one message get fixed headers; only
            // a single message is coloured by importance, with critical checked before high so a
            // message flagged as both gets the critical color.
            if (isAllMessages)
            {
                messageHeaderColor = "#03114d";
                notificationIcon = "MESSAGE_ICON";
            }
            else if (messages.Count() > 1)
            {
                messageHeaderColor = "#006ee7";
                notificationIcon = "NOTIFICATION_ICON";
            }
            else
            {
                var message = messages.FirstOrDefault();
                
                // With an empty list and isAllMessages false, loading stops here and the page is
                // never initialized.
                if(message == null) { return; }

                if (message.IsCritical)
                {
                    messageHeaderColor = "#d0021b";
                } 
                else if (message.IsHigh)
                {
                    messageHeaderColor = "#f5a623";
                } else
                {
                    messageHeaderColor = "#006ee7";
                }

                notificationIcon = "NOTIFICATION_ICON";
            }

            var htmlContent = messages.GetHtmlContent(isAllMessages);

            DSCallConfig
                .SetMethod("messageView_Initialize")
                .AddParam("uniqueId", UniqueId)
                .AddParam("messageHeaderColor", messageHeaderColor)
                .AddParam("notificationIcon", notificationIcon)
                .AddParam("htmlContent", htmlContent)
                .Run(this);
        }

        public void MessageView_Close()
        {
            messages.MarkMessagesAsViewed();
            Close();
        }
    }
}
