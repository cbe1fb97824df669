/*
 * Hashtag in a solution, with a string ID and a title.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class KbArticleSolutionHashtag
    {
        public string ID { get; set; }
        public string Title { get; set; }
    }
}
