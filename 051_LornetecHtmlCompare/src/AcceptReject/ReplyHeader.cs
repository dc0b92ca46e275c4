using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.AcceptReject
{
    /// <summary>
    /// Recognizes the email-client "reply header" block — the "From: / Sent: / To: / Subject:" quote of
    /// the message being replied to.
    /// </summary>
    internal static class ReplyHeader
    {
        /// <summary>
        /// Header field labels that name a sender.
        /// </summary>
        private static readonly HashSet<string> SenderLabels = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            // Language code | From
            "From",     // EN
            "Von",      // DE
            "De",       // FR, ES, PT
            "Da",       // IT
            "Van",      // NL
            "Från",     // SV
            "Fra",      // DA, NB, NO
            "Lähettäjä",// FI
            "Od",       // PL
            "Oddi wrth",// CY
            "Mula kay", // FIL
            "差出人",     // JA
            "发件人",     // ZH
            "寄件者",     // ZH-TW
            "보낸 사람",  // KO
            "От",       // RU
            "Kimden"    // TR
        };

        /// <summary>
        /// Every correspondence-header field label, the sender labels included.
        /// </summary>
        private static readonly HashSet<string> ReplyHeaderFieldLabels = new HashSet<string>(SenderLabels, StringComparer.OrdinalIgnoreCase)
        {
            "Sent", "Gesendet", "Envoyé", "Enviado", "Enviado el", "Enviada em", "Inviato", "Verzonden",
            "Skickat", "Sendt", "Lähetetty", "Wysłano", "Anfonwyd", "Ipinadala", "送信日時", "发送时间",
            "寄件日期", "보낸 날짜", "Отправлено", "Gönderme Tarihi", "To", "An", "À", "Para", "A", "Aan",
            "Till", "Til", "Vastaanottaja", "Do", "At", "Kay", "宛先", "收件人", "收件者", "받는 사람",
            "Кому", "Kime", "Cc", "CC", "Kopie", "Copie", "Kopia", "Subject", "Betreff", "Objet", "Asunto",
            "Oggetto", "Onderwerp", "Assunto", "Ämne", "Emne", "Aihe", "Temat", "Pwnc", "Paksa", "件名",
            "主题", "主旨", "제목", "Тема", "Konu", "Date", "Datum", "Fecha", "Data", "Päivämäärä", "Dyddiad"
        };

        /// <summary>
        /// Whether the element at <paramref name="index"/> opens a reply/forward quote block.
        /// </summary>
        public static bool Is(List<HtmlElement> elements, int index)
        {
            // An index outside the list throws here; callers must pass a valid position.
            HtmlElement element = elements[index];
            if (element is HtmlTextElement)
            {
                // The header title is never a bare text run.
                return false;
            }

            // The match is on a substring, so any id containing this marker counts, and a missing
            // id attribute gives false rather than throwing.
            if (element.Attributes["id"]?.Contains("divRplyFwdMsg", StringComparison.Ordinal) == true)
            {
                // The common Outlook reply/forward block container.
                return true;
            }

            // Paragraphs are judged only by their content; a paragraph never reaches the div style
            // fallback below.
            if (element is HtmlParagraph)
            {
                return IsByParagraph(elements, index);
            }

            if (BodyBlocks.TagOf(element) != "div")
            {
                return false;
            }

            // Fall back to the border-top marker Outlook also uses by itself, without the block markup.
            string style = element.Attributes["style"] ?? string.Empty;
            // Both a top border and one of these colour values must appear in the style text; a
            // border alone is not enough.
            return style.Contains("border-top", StringComparison.OrdinalIgnoreCase)
                   && (style.Contains("#E1E1E1", StringComparison.OrdinalIgnoreCase)
                       || style.Contains("rgb(225, 225, 225)", StringComparison.OrdinalIgnoreCase)
                       || style.Contains("#B5C4DF", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Paragraph form: the block opens with a sender label, carries at least three header field labels and
        /// two line breaks, holds an e-mail address or mailto link, and is shorter than 1000 characters.
        /// </summary>
        private static bool IsByParagraph(List<HtmlElement> elements, int index)
        {
            // The block is materialised once because it is scanned several times below.
            List<HtmlElement> block = BodyBlocks.Inside(elements, index).ToList();

            // The non-blank text runs of the block.
            List<HtmlTextElement> rest = block.OfType<HtmlTextElement>().Where(text => !BodyBlocks.IsBlank(text.Value)).ToList();
            // A block with no visible text cannot hold a header, and rest[0] below needs at least
            // one run.
            if (rest.Count == 0)
            {
                return false;
            }

            // The labels in that text: every label-styled run that ends in a colon.
            List<string> labels = rest.Select(AttributionLabel).Where(label => label != null).ToList();
            // Counts runs that are exactly a carriage return, which stand for line breaks; two are
            // required so that at least three header lines exist.
            int restCharacters = block.OfType<HtmlTextElement>().Count(text => text.Value == "\r");

            string blockValue = BodyBlocks.TextOf(elements, index);
            // Either a literal at sign anywhere in the block text or a mailto link is enough to
            // count as an address.
            bool hasEmail = blockValue.Contains('@') || block.OfType<HtmlHyperlink>().Any(HasMailTo);

            // Only the first visible run decides the opening label; a header whose first bold
            // label is "To:" is rejected even if "From:" follows.
            string resolvedLabel = AttributionLabel(rest[0]);
            // Label matches are counted with duplicates, so "From:", "To:", "To:" already reaches
            // three.
            bool isHeaderFromLabel = resolvedLabel != null
                                     && SenderLabels.Contains(resolvedLabel)
                                     && labels.Count(label => ReplyHeaderFieldLabels.Contains(label)) >= 3
                                     && restCharacters >= 2;

            // The non-short-circuit & still evaluates to false when either side is false; the
            // length cap keeps long quoted bodies that happen to contain labels from matching.
            return isHeaderFromLabel & hasEmail && blockValue.Length < 1000;
        }

        /// <summary>Whether the link points to a "mailto:" address.</summary>
        private static bool HasMailTo(HtmlHyperlink link)
        {
            return link.Attributes["href"]?.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) == true;
        }

        /// <summary>The label named by a label-styled "Label:" or "Label :" text run; null otherwise.</summary>
        private static string AttributionLabel(HtmlTextElement text)
        {
            if (!IsLabelStyle(text.Style))
            {
                return null;
            }

            // Decoding first lets an encoded colon or non-breaking space be handled like the plain
            // character before trimming.
            string value = WebUtility.HtmlDecode(text.Value).Trim();
            // Accepts both the ASCII colon and the full-width colon used in Chinese and Japanese
            // headers, so "差出人：" yields "差出人"; trimming after the cut turns "Objet :" into
            // "Objet".
            return value.Length > 0 && (value[value.Length - 1] == ':' || value[value.Length - 1] == '\uFF1A')
                ? value.Substring(0, value.Length - 1).Trim()
                : null;
        }

        /// <summary>Whether the run is drawn bold.</summary>
        private static bool IsLabelStyle(Style style)
        {
            string weight = style.GetValue("font-weight")?.Trim();
            // Numeric weights count from 600, so "600" and "700" are bold but "500" is not;
            // unparseable values count as not bold.
            return weight != null
                && (weight.Equals("bold", StringComparison.OrdinalIgnoreCase)
                    || weight.Equals("bolder", StringComparison.OrdinalIgnoreCase)
                    || (int.TryParse(weight, out var number) && number >= 600));
        }

    }
}
