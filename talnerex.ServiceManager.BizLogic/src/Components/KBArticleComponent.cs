/*
 * Implements IKBArticleService by passing each call unchanged to KBArticleService: keyword search,
 * advanced search from a request, rating, and sending an article by e-mail. Each method creates a
 * fresh KBArticleService, so no state is kept between calls, and any checks on the input happen in
 * that service.
 */
using talnerex.ServiceManager.BizLogic.Services;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Contracts.ServiceManagement;

namespace talnerex.ServiceManager.BizLogic.Components
{
    public class KBArticleComponent : IKBArticleService
    {
        /// <summary>
        ///  Suchbegriff in SVMKBArticleClassBase[FragmentName]
        /// </summary>
        public talnerex.SPS.Contracts.ServiceManager.DataContracts.KBArticle.KBArticlesSerachResponse GetKBArticles(string searchTerm)
        {
            // A new service for each call; nothing is cached or shared.
            KBArticleService service = new KBArticleService();
            return service.GetKBArticles(searchTerm);
        }


        /// <summary>
        /// Für Freitext Suche im KB Artikel in SSP
        /// </summary>
        public talnerex.SPS.Contracts.ServiceManager.DataContracts.KBArticle.KBArticlesSerachResponse GetKBArticlesAdvanced(talnerex.SPS.Contracts.ServiceManager.DataContracts.KBArticle.KBArticlesSerachRequest request)
        {
            // The request object is passed through as is, and the search itself runs in
            // KBArticleService.
            KBArticleService service = new KBArticleService();
            return service.GetKBArticlesAdvanced(request);
        }


        public void Rate(SPS.Contracts.ServiceManager.DataContracts.RatingInfo info)
        {
            KBArticleService service = new KBArticleService();
            service.Rate(info);
        }


        public void SendKbArticle(talnerex.SPS.Contracts.ServiceManager.DataContracts.KbEmailInfo email)
        {
            KBArticleService service = new KBArticleService();
            service.SendKbArticle(email);
        }
    }
}
