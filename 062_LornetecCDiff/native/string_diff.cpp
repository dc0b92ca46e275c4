// Native "string_diff" library used by Lornetec.CDiff.SuffixAutomaton.
//
// Entry points (Cdecl, UTF-16 text as char16_t*):
//   Change* basic_string_diff(left, leftLength, right, rightLength, &outLength)
//   Change* find_moves(left, leftLength, right, rightLength, lowerBound, matches, matchesLength, &outLength)
//   void    release_changes(Change*)
//
// Every array returned by basic_string_diff or find_moves is allocated with malloc and must be
// handed back to release_changes exactly once. A negative outLength signals failure.
//
// basic_string_diff is a recursive longest-common-substring diff: the longest common substring of
// the two (sub)texts, found with a suffix automaton over the right text, becomes a Match and the
// parts before and after it are diffed the same way. Parts without anything in common become a
// Delete followed by an Insert. The result covers both texts in order.
//
// find_moves looks for blocks of at least lowerBound characters that occur in both texts outside
// the given Match anchors (the long in-place matches of an earlier diff). Each block found is
// reported as a Cut (position in the left text) immediately followed by a Paste (position in the
// right text) carrying the same move id. Blocks that sit between the same pair of anchors on both
// sides are in place, not moved; they are treated as further anchors and are not reported.

#include <algorithm>
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <new>
#include <vector>

#if defined(_WIN32)
#define SD_EXPORT extern "C" __declspec(dllexport)
#define SD_CALL __cdecl
#else
#define SD_EXPORT extern "C" __attribute__((visibility("default")))
#define SD_CALL
#endif

namespace {

// Must match Lornetec.CDiff.ChangeType.
enum ChangeType : int32_t
{
    Match = 0,
    Delete = 1,
    Insert = 2,
    Cut = 3,
    Paste = 4
};

// Must match the sequential layout of Lornetec.CDiff.Change: five 32-bit fields.
struct Change
{
    int32_t type;
    int32_t leftPos;
    int32_t rightPos;
    int32_t length;
    int32_t moveId;
};

static_assert(sizeof(Change) == 20, "Change must be five packed ints");

// Suffix automaton over a sequence of 32-bit symbols. UTF-16 code units use 0..0xFFFF; symbols
// above that are unique separators that never occur in the scanned text.
class SuffixAutomatonIndex
{
public:
    explicit SuffixAutomatonIndex(size_t sequenceLength)
    {
        size_t maxStates = 2 * sequenceLength + 2;
        len_.reserve(maxStates);
        link_.reserve(maxStates);
        firstEnd_.reserve(maxStates);
        head_.reserve(maxStates);

        size_t capacity = 16;
        while (capacity < 6 * sequenceLength + 16) capacity <<= 1;
        keys_.assign(capacity, EmptyKey);
        values_.assign(capacity, 0);
        mask_ = capacity - 1;

        NewState(0, -1, -1);
        last_ = 0;
    }

    void Extend(uint32_t symbol, int32_t position)
    {
        int32_t cur = NewState(len_[last_] + 1, -1, position);
        int32_t p = last_;
        while (p != -1 && Find(p, symbol) < 0)
        {
            Set(p, symbol, cur);
            p = link_[p];
        }
        if (p == -1)
        {
            link_[cur] = 0;
        }
        else
        {
            int32_t q = Find(p, symbol);
            if (len_[p] + 1 == len_[q])
            {
                link_[cur] = q;
            }
            else
            {
                int32_t clone = NewState(len_[p] + 1, link_[q], firstEnd_[q]);
                for (int32_t e = head_[q]; e != -1; e = edgeNext_[e])
                {
                    Set(clone, edgeSymbol_[e], Find(q, edgeSymbol_[e]));
                }
                while (p != -1 && Find(p, symbol) == q)
                {
                    Set(p, symbol, clone);
                    p = link_[p];
                }
                link_[q] = clone;
                link_[cur] = clone;
            }
        }
        last_ = cur;
    }

    int32_t Find(int32_t state, uint32_t symbol) const
    {
        uint64_t key = MakeKey(state, symbol);
        size_t slot = Hash(key) & mask_;
        while (true)
        {
            uint64_t k = keys_[slot];
            if (k == key) return values_[slot];
            if (k == EmptyKey) return -1;
            slot = (slot + 1) & mask_;
        }
    }

    int32_t Length(int32_t state) const { return len_[state]; }
    int32_t Link(int32_t state) const { return link_[state]; }
    int32_t FirstEnd(int32_t state) const { return firstEnd_[state]; }

private:
    static constexpr uint64_t EmptyKey = ~uint64_t(0);

    static uint64_t MakeKey(int32_t state, uint32_t symbol)
    {
        return (uint64_t(uint32_t(state)) << 32) | symbol;
    }

    static uint64_t Hash(uint64_t key)
    {
        key ^= key >> 33;
        key *= 0xff51afd7ed558ccdULL;
        key ^= key >> 33;
        key *= 0xc4ceb9fe1a85ec53ULL;
        key ^= key >> 33;
        return key;
    }

    int32_t NewState(int32_t length, int32_t link, int32_t firstEnd)
    {
        len_.push_back(length);
        link_.push_back(link);
        firstEnd_.push_back(firstEnd);
        head_.push_back(-1);
        return int32_t(len_.size() - 1);
    }

    void Set(int32_t state, uint32_t symbol, int32_t target)
    {
        uint64_t key = MakeKey(state, symbol);
        size_t slot = Hash(key) & mask_;
        while (true)
        {
            uint64_t k = keys_[slot];
            if (k == key)
            {
                values_[slot] = target;
                return;
            }
            if (k == EmptyKey) break;
            slot = (slot + 1) & mask_;
        }
        keys_[slot] = key;
        values_[slot] = target;
        edgeSymbol_.push_back(symbol);
        edgeNext_.push_back(head_[state]);
        head_[state] = int32_t(edgeSymbol_.size() - 1);
        if (++count_ * 2 > keys_.size()) Grow();
    }

    void Grow()
    {
        std::vector<uint64_t> oldKeys;
        std::vector<int32_t> oldValues;
        oldKeys.swap(keys_);
        oldValues.swap(values_);
        keys_.assign(oldKeys.size() * 2, EmptyKey);
        values_.assign(oldKeys.size() * 2, 0);
        mask_ = keys_.size() - 1;
        for (size_t i = 0; i < oldKeys.size(); ++i)
        {
            if (oldKeys[i] == EmptyKey) continue;
            size_t slot = Hash(oldKeys[i]) & mask_;
            while (keys_[slot] != EmptyKey) slot = (slot + 1) & mask_;
            keys_[slot] = oldKeys[i];
            values_[slot] = oldValues[i];
        }
    }

    std::vector<int32_t> len_;
    std::vector<int32_t> link_;
    std::vector<int32_t> firstEnd_; // sequence index where the state's first occurrence ends
    std::vector<int32_t> head_;     // first outgoing edge (for cloning)
    std::vector<uint32_t> edgeSymbol_;
    std::vector<int32_t> edgeNext_;
    std::vector<uint64_t> keys_;
    std::vector<int32_t> values_;
    size_t mask_ = 0;
    size_t count_ = 0;
    int32_t last_ = 0;
};

struct CommonSubstring
{
    int32_t length = 0;
    int32_t leftStart = 0;  // position in the left text
    int32_t rightStart = 0; // position in the right text
};

// Longest common substring of left[l0, l1) and right[r0, r1).
// Extends the current match (state, length) by c: follows suffix links until c can follow the
// matched text, then takes that transition, or falls back to the empty match at the root.
void Advance(const SuffixAutomatonIndex& sam, int32_t& state, int32_t& length, uint32_t c)
{
    while (state != 0 && sam.Find(state, c) < 0)
    {
        state = sam.Link(state);
        length = sam.Length(state);
    }
    int32_t next = sam.Find(state, c);
    if (next >= 0)
    {
        state = next;
        ++length;
    }
    else
    {
        state = 0;
        length = 0;
    }
}

CommonSubstring LongestCommonSubstring(const char16_t* left, int32_t l0, int32_t l1,
                                       const char16_t* right, int32_t r0, int32_t r1)
{
    SuffixAutomatonIndex sam(size_t(r1 - r0));
    for (int32_t i = r0; i < r1; ++i) sam.Extend(right[i], i - r0);

    CommonSubstring best;
    int32_t state = 0;
    int32_t length = 0;
    for (int32_t i = l0; i < l1; ++i)
    {
        Advance(sam, state, length, left[i]);
        if (length > best.length)
        {
            best.length = length;
            best.leftStart = i - length + 1;
            best.rightStart = r0 + sam.FirstEnd(state) - length + 1;
        }
    }
    return best;
}

class ChangeList
{
public:
    void Add(ChangeType type, int32_t leftPos, int32_t rightPos, int32_t length, int32_t moveId = 0)
    {
        if (length <= 0) return;
        if (!changes_.empty() && moveId == 0)
        {
            Change& back = changes_.back();
            // Adjacent runs of the same kind are merged into one.
            if (back.type == type && back.moveId == 0 &&
                ((type == Match && back.leftPos + back.length == leftPos && back.rightPos + back.length == rightPos) ||
                 (type == Delete && back.leftPos + back.length == leftPos) ||
                 (type == Insert && back.rightPos + back.length == rightPos)))
            {
                back.length += length;
                return;
            }
        }
        changes_.push_back(Change{type, leftPos, rightPos, length, moveId});
    }

    Change* Release(int32_t* outLength)
    {
        *outLength = int32_t(changes_.size());
        Change* result = static_cast<Change*>(std::malloc(std::max<size_t>(1, changes_.size()) * sizeof(Change)));
        if (result == nullptr) throw std::bad_alloc();
        if (!changes_.empty()) std::memcpy(result, changes_.data(), changes_.size() * sizeof(Change));
        return result;
    }

private:
    std::vector<Change> changes_;
};

struct Region
{
    int32_t l0, l1, r0, r1;
    // A region either still has to be diffed, or is a Match already found that only has to be
    // emitted in its turn.
    bool isMatch;
};

void Diff(const char16_t* left, int32_t leftLength, const char16_t* right, int32_t rightLength, ChangeList& out)
{
    // Explicit stack instead of recursion: the right part is pushed before the match and the left
    // part, so the regions are emitted in text order.
    std::vector<Region> stack;
    stack.push_back(Region{0, leftLength, 0, rightLength, false});
    while (!stack.empty())
    {
        Region r = stack.back();
        stack.pop_back();
        if (r.isMatch)
        {
            out.Add(Match, r.l0, r.r0, r.l1 - r.l0);
            continue;
        }

        // Common prefix and suffix are matched directly.
        int32_t prefix = 0;
        while (r.l0 + prefix < r.l1 && r.r0 + prefix < r.r1 && left[r.l0 + prefix] == right[r.r0 + prefix]) ++prefix;
        int32_t suffix = 0;
        while (r.l1 - suffix > r.l0 + prefix && r.r1 - suffix > r.r0 + prefix &&
               left[r.l1 - suffix - 1] == right[r.r1 - suffix - 1]) ++suffix;

        int32_t l0 = r.l0 + prefix, l1 = r.l1 - suffix, r0 = r.r0 + prefix, r1 = r.r1 - suffix;
        out.Add(Match, r.l0, r.r0, prefix);

        CommonSubstring common;
        if (l0 < l1 && r0 < r1) common = LongestCommonSubstring(left, l0, l1, right, r0, r1);
        if (common.length == 0)
        {
            // Nothing in common: the left part is deleted and the right part inserted.
            out.Add(Delete, l0, r0, l1 - l0);
            out.Add(Insert, l1, r0, r1 - r0);
            out.Add(Match, l1, r1, suffix);
            continue;
        }

        int32_t ml1 = common.leftStart + common.length;
        int32_t mr1 = common.rightStart + common.length;
        if (suffix > 0) stack.push_back(Region{l1, r.l1, r1, r.r1, true});
        stack.push_back(Region{ml1, l1, mr1, r1, false});
        stack.push_back(Region{common.leftStart, ml1, common.rightStart, mr1, true});
        stack.push_back(Region{l0, common.leftStart, r0, common.rightStart, false});
    }
}

struct Anchor
{
    int32_t leftPos, rightPos, length;
};

// Number of anchors that end at or before the position on the given side, i.e. the index of the
// gap between anchors the position lies in.
int32_t GapIndex(const std::vector<Anchor>& anchors, int32_t position, bool leftSide)
{
    int32_t count = 0;
    for (const Anchor& a : anchors)
    {
        int32_t end = (leftSide ? a.leftPos : a.rightPos) + a.length;
        if (end <= position) ++count;
    }
    return count;
}

void FindMoves(const char16_t* left, int32_t leftLength, const char16_t* right, int32_t rightLength,
               int32_t lowerBound, const Change* matches, int32_t matchesLength, ChangeList& out)
{
    if (lowerBound < 1) lowerBound = 1;

    std::vector<char> leftUsed(size_t(leftLength), 0);
    std::vector<char> rightUsed(size_t(rightLength), 0);
    std::vector<Anchor> anchors;

    auto mark = [](std::vector<char>& used, int32_t pos, int32_t length) {
        int32_t from = std::max<int32_t>(0, pos);
        int32_t to = std::min<int32_t>(int32_t(used.size()), pos + length);
        for (int32_t i = from; i < to; ++i) used[size_t(i)] = 1;
    };

    for (int32_t i = 0; i < matchesLength; ++i)
    {
        const Change& m = matches[i];
        if (m.length <= 0) continue;
        mark(leftUsed, m.leftPos, m.length);
        mark(rightUsed, m.rightPos, m.length);
        anchors.push_back(Anchor{m.leftPos, m.rightPos, m.length});
    }

    int32_t moveId = 1;
    while (true)
    {
        // Automaton over the free parts of the right text; a fresh separator symbol closes each
        // free segment so no common substring can span a used part.
        std::vector<int32_t> original;
        original.reserve(size_t(rightLength) + 1);
        uint32_t separator = 0x10000;
        SuffixAutomatonIndex sam(2 * size_t(rightLength) + 1);
        bool previousFree = false;
        for (int32_t i = 0; i < rightLength; ++i)
        {
            if (rightUsed[size_t(i)])
            {
                if (previousFree)
                {
                    sam.Extend(separator++, int32_t(original.size()));
                    original.push_back(-1);
                }
                previousFree = false;
                continue;
            }
            sam.Extend(right[i], int32_t(original.size()));
            original.push_back(i);
            previousFree = true;
        }

        CommonSubstring best;
        int32_t state = 0;
        int32_t length = 0;
        for (int32_t i = 0; i < leftLength; ++i)
        {
            if (leftUsed[size_t(i)])
            {
                state = 0;
                length = 0;
                continue;
            }
            Advance(sam, state, length, left[i]);
            if (length > best.length)
            {
                best.length = length;
                best.leftStart = i - length + 1;
                best.rightStart = original[size_t(sam.FirstEnd(state) - length + 1)];
            }
        }

        if (best.length < lowerBound) break;

        mark(leftUsed, best.leftStart, best.length);
        mark(rightUsed, best.rightStart, best.length);

        if (GapIndex(anchors, best.leftStart, true) == GapIndex(anchors, best.rightStart, false))
        {
            // Same gap on both sides: the block is in place, so it only anchors further searches.
            anchors.push_back(Anchor{best.leftStart, best.rightStart, best.length});
            continue;
        }

        out.Add(Cut, best.leftStart, -1, best.length, moveId);
        out.Add(Paste, -1, best.rightStart, best.length, moveId);
        ++moveId;
    }
}

} // namespace

SD_EXPORT Change* SD_CALL basic_string_diff(const char16_t* leftStr, int32_t leftStrLength,
                                             const char16_t* rightStr, int32_t rightStrLength,
                                             int32_t* outStrLength)
{
    try
    {
        if (leftStrLength < 0 || rightStrLength < 0 ||
            (leftStr == nullptr && leftStrLength > 0) || (rightStr == nullptr && rightStrLength > 0))
        {
            *outStrLength = -1;
            return nullptr;
        }
        ChangeList changes;
        Diff(leftStr, leftStrLength, rightStr, rightStrLength, changes);
        return changes.Release(outStrLength);
    }
    catch (...)
    {
        *outStrLength = -1;
        return nullptr;
    }
}

SD_EXPORT Change* SD_CALL find_moves(const char16_t* leftStr, int32_t leftStrLength,
                                      const char16_t* rightStr, int32_t rightStrLength,
                                      int32_t lowerStringLengthBound, const Change* matches, int32_t matchesLength,
                                      int32_t* outStrLength)
{
    try
    {
        if (leftStrLength < 0 || rightStrLength < 0 || matchesLength < 0 ||
            (leftStr == nullptr && leftStrLength > 0) || (rightStr == nullptr && rightStrLength > 0) ||
            (matches == nullptr && matchesLength > 0))
        {
            *outStrLength = -1;
            return nullptr;
        }
        ChangeList changes;
        FindMoves(leftStr, leftStrLength, rightStr, rightStrLength, lowerStringLengthBound, matches, matchesLength,
                  changes);
        return changes.Release(outStrLength);
    }
    catch (...)
    {
        *outStrLength = -1;
        return nullptr;
    }
}

SD_EXPORT void SD_CALL release_changes(Change* pChange)
{
    std::free(pChange);
}
