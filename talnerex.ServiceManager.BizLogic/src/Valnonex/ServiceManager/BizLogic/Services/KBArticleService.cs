/*
 * Exposes knowledge base article search, rating and sending through IKBArticleService by passing
 * each call unchanged to a single KBArticleComponent created in the constructor; no call opens a
 * security context.
 */
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts.KBArticle;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using talnerex.ServiceManager.BizLogic.Components;

namespace Valnonex.ServiceManager.BizLogic.Services
{
  public class KBArticleService : IKBArticleService
  {
    protected KBArticleComponent Component { get; private set; }

    public KBArticleService()
    {
      Component = new KBArticleComponent();
    }

    /// <summary>
    /// Passes the raw search term through; the advanced method takes a request object instead.
    /// </summary>
    public KBArticlesSerachResponse GetKBArticles(string searchTerm)
    {
      return Component.GetKBArticles(searchTerm);
    }

    public KBArticlesSerachResponse GetKBArticlesAdvanced(KBArticlesSerachRequest request)
    {
      return Component.GetKBArticlesAdvanced(request);
    }

    public void Rate(RatingInfo info)
    {
      Component.Rate(info);
    }

    public void SendKbArticle(KbEmailInfo email)
    {
      Component.SendKbArticle(email);
    }
  }
}
