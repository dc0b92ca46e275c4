/*
 * Holds one classification candidate of a given ClassType at a fixed depth, with scores that
 * callers set after construction and combine through Score. Candidates order by depth only, and
 * the float comparison ranks a candidate against a bare depth value on the same scale.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    public class Candidate : IComparable<Candidate>, IComparable<float>
    {
        private readonly ClassType _type;
        private readonly float _depth;
        private readonly string _uniqueId;

        /// <summary>
        /// Set only by the constructor or by Clone, and adds a flat bonus of 1 to Score.
        /// </summary>
        private bool _isStrongest = false;
        /// <summary>
        /// Not a constructor parameter and starts at 0, so until it is set Score returns only the
        /// strongest bonus.
        /// </summary>
        private float _depthScore = 0f;
        private float _globalScore = 0f;
        private float _runScore = 0f;
        /// <summary>
        /// The set passed in is stored as is, and Clone passes the same set on, so adding fonts to
        /// a clone also changes the source.
        /// </summary>
        private readonly HashSet<FontKey> _fonts;
        
        public ClassType Type => _type;
        public float Depth => _depth;
        public string UniqueId => _uniqueId;

        public bool IsStrongest
        {
            get => _isStrongest;
            private set => _isStrongest = value;
        }

        public float DepthScore
        {
            get => _depthScore;
            set => _depthScore = value;
        }

        public float GlobalScore
        {
            get => _globalScore;
            set => _globalScore = value;
        }

        public float RunScore
        {
            get => _runScore;
            set => _runScore = value;
        }

        public HashSet<FontKey> Fonts => _fonts;

        public Candidate(
            ClassType type,
            float depth,
            string? uniqueId = null,
            bool isStrongest = false,
            HashSet<FontKey>? fonts = null,
            float globalScore = 0f,
            float runScore = 0f)
        {
            _type = type;
            _depth = depth;
            IsStrongest = isStrongest;
            // A missing id becomes a fresh GUID string, and Clone reuses the id, so a clone keeps
            // its source's identity.
            _uniqueId = uniqueId ?? Guid.NewGuid().ToString();
            _fonts = fonts ?? new HashSet<FontKey>();
            GlobalScore = globalScore;
            RunScore = runScore;
        }

        /// <summary>
        /// The clone keeps the current strongest flag, and the argument can only raise it to true,
        /// never clear it.
        /// </summary>
        public Candidate Clone(bool isStrongest = false)
        {
            var clone = new Candidate(
                Type,
                Depth,
                UniqueId,
                IsStrongest,
                Fonts,
                GlobalScore,
                RunScore);

            if (isStrongest)
                clone.IsStrongest = true;

            return clone;
        }

        public float Score()
        {
            // Example: global 0.5, run 0.3 and depth score 2 give 1.6, or 2.6 when strongest.
            return (GlobalScore + RunScore) * DepthScore + (IsStrongest ? 1 : 0);
        }

        public int CompareTo(Candidate? other)
        {
            if (other == null)
                return 1;

            // Distinct candidates at equal depth also return 0, so sorting treats them as ties.
            return ReferenceEquals(this, other) ? 0 : Depth.CompareTo(other.Depth);
        }

        /// <summary>
        /// Uses the same depth ordering as the candidate comparison.
        /// </summary>
        public int CompareTo(float other)
        {
            return Depth.CompareTo(other);
        }
    }
}
