/*
 * Caches base64-encoded image strings per change type, each slot holding at most two entries of
 * different widths. Get and Set share one lock, so a slot's two-entry state is read and replaced
 * atomically. The decode-failure flag sits outside that lock and can only be switched on, never
 * back off.
 */
#pragma warning disable

namespace Lornetec.Html.Compare
{
    using Lornetec.Html.Model.Elements;
    using Lornetec.Utilities.NetStandard.Collections;

    public sealed class ImageVariants
    {
        private readonly
            DefaultDictionary<Model.Elements.ChangeType, VariantSlot>
            variants;

        private readonly System.Threading.Lock @lock;
        private bool _decodeFailed;

        public ImageVariants()
        {
            // Slots come from the factory passed here, one VariantSlot per change type.
            variants = new DefaultDictionary<
                ChangeType, VariantSlot
                >(() => new VariantSlot());
            @lock = new System.Threading.Lock();
        }

        public bool DecodeFailed
        {
            get => _decodeFailed;
            private set => _decodeFailed = value;
        }

        public void MarkDecodeFailed() => DecodeFailed = true;

        public string? Get(ChangeType changeType, int? width)
        {
            lock (@lock)
            {
                return variants[changeType].getBase64(width);
            }
        }

        public void Set(ChangeType changeType, int? width, string entry)
        {
            lock (@lock)
            {
                variants[changeType].Set(width, entry);
            }
        }

        private sealed class VariantSlot
        {
            private Variant? current;
            private Variant? previous;

            public string? getBase64(int? width)
            {
                // Current is checked first, so it is the one returned if both entries hold the
                // same width.
                if (current != null && current.Width == width)
                {
                    return current.Base64;
                }

                if (previous != null && previous.Width == width)
                {
                    return previous.Base64;
                }

                return null;
            }

            public void Set(int? width, string base64)
            {
                // The entry of the current width is overwritten and the previous one is kept.
                // Otherwise the current entry moves to previous and the older previous is dropped.
                // For example, Set(100,a) then Set(200,b) leaves 200 and 100, and a third
                // Set(300,c) leaves 300 and 200.
                if (current?.Width == width)
                {
                    // Replace existing variant if available.
                    current = new Variant(width, base64);
                    return;
                }

                previous = current;
                current = new Variant(width, base64);
            }

            private record Variant(int? Width, string Base64);
        }
    }
}
