using System;
using System.Collections.Generic;
using talnerex.ServiceManager.BizLogic.Services;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using Xunit;

namespace talnerex.ServiceManager.BizLogic.Tests
{
    public class NotificationTests
    {
        // A KB article mail without recipients stops before any address is looked up or sent.
        [Fact]
        public void Kb_article_mail_without_recipients_is_refused()
        {
            var service = new KBArticleService();

            var ex = Assert.ThrowsAny<Exception>(() => service.SendKbArticle(new KbEmailInfo { Subject = "x", EmailRecipients = new List<EmailRecipientInfo>() }));
            Assert.Equal(typeof(Exception), ex.GetType());
        }
    }
}
