/*
 * Requests a generated article from a remote HTTP service and turns its JSON reply into a string.
 * CreateArticle merges a caller-supplied raw query string with the typed options, posts the result
 * as a form to the configured server, and reads status, error_message and article through
 * JsonHelper. Configurator supplies the server, key, timeout and fallback text. Each call clears
 * IsError and ErrorMessage and may then set them, so they describe only the latest call. Failures
 * also return the fallback text, so callers must check IsError to tell an error from a real
 * article.
 */
namespace CyneRex.ArticleForge
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Web;

    using CyneRex.CommandCenter;
    using CyneRex.InterfacesLibrary.Enums.Http;

    /// <summary>
    /// Сервис SpinTax
    /// </summary>
    public class ArticleForge
    {
        /// <summary>
        /// Supplies the server address, secret key, timeout and fallback text; its properties are
        /// read at request time rather than cached here.
        /// </summary>
        private readonly Configurator _cfg;

        /// <summary>
        /// Получает значение, указывающее, является ли ответ ошибочным.
        /// </summary>
        /// <value>
        ///   <c>true</c> если сообщение ошибочное иначе, <c>false</c>.
        /// </value>
        public bool IsError { get; private set; }

        /// <summary>
        /// Получает описание сообщения об ошибке
        /// </summary>
        /// <value>
        /// Пустую строку в случае отсутствия ошибки.
        /// </value>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArticleForge"/> class.
        /// </summary>
        public ArticleForge()
        {
            _cfg = new Configurator();
        }

        /// <summary>
        /// Called at the start of each CreateArticle so the error state reflects only that call.
        /// </summary>
        private void ResetError()
        {
            IsError = false;
            ErrorMessage = "";
        }

        /// <summary>
        /// Records the failure and returns the prefixed text so it can be passed straight into an
        /// exception. The catch block in CreateArticle then sees IsError already set and keeps this
        /// message instead of the generic one.
        /// </summary>
        private string CreateError(string message)
        {
            IsError = true;
            ErrorMessage = "ArticleForge " + message;
            return ErrorMessage;
        }

        /// <summary>
        /// Создаёт статью по ключевому слову
        /// </summary>
        /// <param name="keyword">A keyword.</param>
        /// <param name="subKeyword">A sub keywords.</param>
        /// <param name="sentenceVariation">The sentence variation.</param>
        /// <param name="paragraphVariation">The paragraph variation.</param>
        /// <param name="shuffleParagraphs">if set to <c>true</c> [shuffle paragraphs].</param>
        /// <param name="length">The length.</param>
        /// <param name="title">if set to <c>true</c> [title].</param>
        /// <param name="image">The image.</param>
        /// <param name="video">The video.</param>
        /// <param name="autoLinks">The auto links.</param>
        /// <param name="quality">The quality.</param>
        /// <param name="regularSpinner">if set to <c>true</c> [regular spinner].</param>
        /// <param name="turingSpinner">if set to <c>true</c> [turing spinner].</param>
        /// <param name="rewriteSentence">if set to <c>true</c> [rewrite sentence].</param>
        /// <param name="rearrangeSentence">if set to <c>true</c> [rearrange sentence].</param>
        /// <param name="additionalParameters">The additional parameters.</param>
        /// <returns>The article text</returns>
        public string CreateArticle(
            string keyword,
            string subKeyword = null,
            int? sentenceVariation = null,
            int? paragraphVariation = null,
            bool? shuffleParagraphs = null,
            string length = null,
            bool? title = null,
            float? image = null,
            float? video = null,
            string autoLinks = null,
            int? quality = null,
            bool? regularSpinner = null,
            bool? turingSpinner = null,
            bool? rewriteSentence = null,
            bool? rearrangeSentence = null,
            string additionalParameters = null)
        {
            try
            {
                ResetError();
                // A fixed culture for F2 formatting, so image and video always use a dot as the
                // decimal separator. For example, 0.5 becomes 0.50 even where the thread culture
                // uses a comma.
                var en = new CultureInfo("en");
                // Holds the lowercased names from additionalParameters. Each typed option below is
                // added only if its name is absent here, so raw parameters win. Example:
                // "Length=long&x=1" gives the names length and x, so the length argument is
                // ignored.
                var names = new List<string>();
                // Pairs for the request body, in order: raw parameters first, then typed ones. Raw
                // pairs are sent as given, without URL encoding.
                var list = new List<string>();
                if (!string.IsNullOrWhiteSpace(additionalParameters))
                {
                    var parameters = additionalParameters.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                    list.AddRange(parameters);
                    names.AddRange(parameters.Select(s => s.Substring(0, s.IndexOf('=')).ToLower()));
                }

                if (!string.IsNullOrEmpty(autoLinks))
                {
                    // Each non-empty line becomes one URL-encoded link, and joining them with the
                    // separator yields repeated keys once the prefix below is added. Example:
                    // lines a and b give "a&auto_links[]=b", which is later sent as
                    // auto_links[]=a&auto_links[]=b.
                    var links = autoLinks.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    links = links.Select(HttpUtility.UrlEncode).ToArray();
                    autoLinks = string.Join("&auto_links[]=", links);
                }

                // The secret key is inserted unencoded unless the raw parameters already carry
                // one.
                if (!names.Contains("key"))
                {
                    list.Add(string.Format("key={0}", _cfg.SecretKey));
                }

                if (!names.Contains("keyword"))
                {
                    list.Add(string.Format("keyword={0}", HttpUtility.UrlEncode(keyword)));
                }

                if (subKeyword != null && !names.Contains("sub_keywords"))
                {
                    list.Add(string.Format("sub_keywords={0}", HttpUtility.UrlEncode(subKeyword)));
                }

                if (sentenceVariation.HasValue && !names.Contains("sentence_variation"))
                {
                    list.Add(string.Format("sentence_variation={0}", sentenceVariation));
                }

                if (paragraphVariation.HasValue && !names.Contains("paragraph_variation"))
                {
                    list.Add(string.Format("paragraph_variation={0}", paragraphVariation));
                }

                if (shuffleParagraphs.HasValue && !names.Contains("shuffle_paragraphs"))
                {
                    // Booleans are sent as 1 or 0, and options left null are omitted from the
                    // request altogether.
                    list.Add(string.Format("shuffle_paragraphs={0}", shuffleParagraphs.Value ? 1 : 0));
                }

                if (length != null && !names.Contains("length"))
                {
                    list.Add(string.Format("length={0}", length));
                }

                if (title.HasValue && !names.Contains("title"))
                {
                    list.Add(string.Format("title={0}", title.Value ? 1 : 0));
                }

                if (image.HasValue && !names.Contains("image"))
                {
                    list.Add(string.Format("image={0}", image.Value.ToString("F2", en)));
                }

                if (video.HasValue && !names.Contains("video"))
                {
                    list.Add(string.Format("video={0}", video.Value.ToString("F2", en)));
                }

                // An empty autoLinks string passes this null test and sends auto_links[]= with no
                // value.
                if (autoLinks != null && !names.Contains("auto_links[]"))
                {
                    list.Add(string.Format("auto_links[]={0}", autoLinks));
                }

                if (quality.HasValue && !names.Contains("quality"))
                {
                    list.Add(string.Format("quality={0}", quality));
                }

                if (regularSpinner.HasValue && !names.Contains("regular_spinner"))
                {
                    list.Add(string.Format("regular_spinner={0}", regularSpinner.Value ? 1 : 0));
                }

                if (turingSpinner.HasValue && !names.Contains("turing_spinner"))
                {
                    list.Add(string.Format("turing_spinner={0}", turingSpinner.Value ? 1 : 0));
                }

                if (rewriteSentence.HasValue && !names.Contains("rewrite_sentence"))
                {
                    list.Add(string.Format("rewrite_sentence={0}", rewriteSentence.Value ? 1 : 0));
                }

                if (rearrangeSentence.HasValue && !names.Contains("rearrange_sentence"))
                {
                    list.Add(string.Format("rearrange_sentence={0}", rearrangeSentence.Value ? 1 : 0));
                }

                // The endpoint name is appended directly to Server, so the configured address must
                // end with a slash. The body is the pairs joined by &, and the timeout comes from
                // configuration.
                var answer = ZennoPoster.HttpPost(
                    string.Format("{0}create_article", _cfg.Server),
                    string.Join("&", list),
                    "application/x-www-form-urlencoded",
                    "",
                    "UTF-8",
                    ResponceType.BodyOnly,
                    _cfg.ConnectionTimeout,
                    "",
                    "",
                    true,
                    5,
                    null,
                    null,
                    false);
                // An empty reply and each parse failure below go through CreateError before
                // throwing, so the catch block keeps the specific message.
                if (string.IsNullOrWhiteSpace(answer))
                {
                    throw new Exception(CreateError("Нет ответа от сервера"));
                }

                var dict = JsonHelper.ParseJson(answer);
                if (dict == null)
                {
                    throw new Exception(CreateError("Неверный ответ сервера"));
                }

                // Only the first parsed object is read. A reply that is a JSON array with no
                // objects makes dict[0] throw, which ends in the generic message.
                var status = JsonHelper.GetParamFromDictionary(dict[0], "status") as string;
                if (string.IsNullOrWhiteSpace(status))
                {
                    throw new Exception(CreateError("Не удалось разобрать ответ сервера"));
                }

                // A Fail status surfaces the server's error_message after the prefix; any other
                // status value is treated as success.
                if (status.Equals("Fail", StringComparison.OrdinalIgnoreCase))
                {
                    var error = JsonHelper.GetParamFromDictionary(dict[0], "error_message") as string;
                    throw new Exception(CreateError(error));
                }

                var article = JsonHelper.GetParamFromDictionary(dict[0], "article") as string;
                // A success without article text yields the fallback answer but leaves IsError
                // false.
                if (string.IsNullOrEmpty(article))
                {
                    return _cfg.DefaultAnswer;
                }

                return article;
            }
            catch (Exception)
            {
                // Any other exception gets a generic message naming the server, while errors
                // already recorded by CreateError are kept.
                if (!IsError)
                {
                    IsError = true;
                    ErrorMessage = "Невозможно получить ответ с " + _cfg.Server;
                }
            }

            // Reached only after an exception, so every failure returns the same fallback text as
            // an empty article does.
            return _cfg.DefaultAnswer;
        }
    }
}
