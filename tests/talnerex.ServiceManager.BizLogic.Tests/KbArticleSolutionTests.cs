/*
 * Checks that TransformSolution turns anchors marked with data-kbarticle, in either quote style,
 * into portal links built from the object id and display text the two callbacks supply, and
 * reduces an anchor whose lookup gives Guid.Empty to its inner text with entities left encoded.
 */
using System;
using Valnonex.ServiceManager.BizLogic.Services;
using Xunit;

namespace talnerex.ServiceManager.BizLogic.Tests
{
    public class KbArticleSolutionTests
    {
        [Fact]
        public void KBArticleSolution_LinksReferencedArticlesByObjectId_AndKeepsOnlyTheTextOfGoneOnes()
        {
            Guid known = Guid.NewGuid(), gone = Guid.NewGuid(), objectId = Guid.NewGuid();
            string solution = $"<p>See <a data-kbarticle=\"{known}\">printer</a> or <a data-kbarticle='{gone}'>old &amp; gone</a>.</p>";

            string html = KbArticleService.TransformSolution(solution, RequestTransformSolutionFrom.Portal,
                (id, subject) => id == known ? "KB-7: " + subject : string.Empty,
                (table, id) => table == "SVMKBArticleClassBase" && id != gone ? objectId : Guid.Empty);

            Assert.Equal($"<p>See <a href=\"/Portal/Pages/Support/KBArticleDetails.aspx?ArticleID={objectId}\">KB-7: printer</a> or old &amp; gone.</p>", html);
        }
    }
}
