using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema;
using System.Globalization;

namespace Lornetec.Docx.Format.Ids
{
    public class DurableId : RelationshipId<DurableId>
    {
        private DurableId(string id)
            : base(id)
        {
        }

        private static DurableId From(string id)
        {
            return new DurableId(id);
        }

        public static DurableId FromW16Cid(IReadOnlyXElement e)
        {
            return From(e.Attribute(XNames.W16cid.durableId).AssertNotNull().Value);
        }

        public static DurableId FromW16Cex(IReadOnlyXElement e)
        {
            return From(e.Attribute(XNames.W16cex.durableId).AssertNotNull().Value);
        }

        /// <summary>
        /// The generator is seeded differently on each run, so generated ids vary between runs.
        /// The instance is shared and not locked.
        /// </summary>
        private static readonly System.Random Rnd = new System.Random();

        public static DurableId Random()
        {
            // Upper bound is exclusive, so the result is always eight digits: 10000000 to
            // 99999999.
            return From(Rnd.Next(10000000, 100000000).ToString(CultureInfo.InvariantCulture));
        }
    }
}
