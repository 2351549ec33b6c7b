/*
 * Encodes one vertex of a canonic position as an integer name: 0 to 3 for numbered vertices, then
 * ranges of 1-region, 2-region and child letters, then four end markers for boundary, region, land
 * and position. A vertex may also be linked to a slot of a drawing boundary. CreatePosition reads
 * a text position: it first expands the run notation made by ShortenSingletons, then closes
 * boundaries, regions and lands as separator characters arrive. AddToBuilder writes one vertex
 * back in the same alphabet. Static renaming helpers rewrite letters inside boundaries and lands
 * in place, numbering them in first-seen order, and the lives helpers score vertices and
 * sequences. Every rename keeps the vertex's connection, while the Create methods start
 * unconnected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace GameModel.Canonic {
    [JsonObject(MemberSerialization.Fields)]
    public struct Vertex: IDeepCopyable<Vertex> {
        /// <summary>
        /// Lives of a numbered vertex 0, 1 or 2 are MaximumDegree minus its name, so 0 gives 3 and
        /// 2 gives 1.
        /// </summary>
        public const int MaximumDegree = 3;
        /// <summary>
        /// Names 0 to 3 are the numbered vertices, and each is written as its own digit.
        /// </summary>
        private const int _0VertexName = 0;
        private const int _1VertexName = 1;
        private const int _2VertexName = 2;
        private const int _3VertexName = 3;
        private const char _0VertexChar = '0';
        private const char _1VertexChar = '1';
        private const char _2VertexChar = '2';
        private const char _3VertexChar = '3';
        /// <summary>
        /// Names 4..103 are the 1-region letters and 104..203 the 2-region letters; only the first
        /// twelve 1-region ('a'..'l') and 25 2-region ('A'..'Y') names have a single-character form.
        /// </summary>
        private const int First1RegionVertexName = 4;
        private const int Last1RegionVertexName = 103;
        private const int First2RegionVertexName = 104;
        private const int Last2RegionVertexName = 203;
        private const char First1RegionVertexChar = 'a';
        private const char Last1RegionVertexChar = 'l';
        private const char First2RegionVertexChar = 'A';
        private const char Last2RegionVertexChar = 'Y';
        /// <summary>
        /// 'm' and 'n' start the parenthesised form for 1-region and 2-region letters whose index
        /// has no single character.
        /// </summary>
        private const char _1RegionExtensionChar = 'm';
        private const char _2RegionExpansionChar = 'n';
        /// <summary>
        /// Child letters 204..206 count both as letters and as temporary vertices, and 2-region
        /// renaming moves them into the 2-region range.
        /// </summary>
        private const int ChildVertex1Name = 204;
        private const int ChildVertex2Name = 205;
        private const int ChildVertex3Name = 206;
        private const char ChildVertex1Char = '-';
        private const char ChildVertex2Char = '=';
        private const char ChildVertex3Char = '#';
        /// <summary>
        /// Letters span all 1-region, 2-region and child names, 4..206.
        /// </summary>
        private const int FirstLetterName = 4;
        private const int LastLetterName = 206;
        /// <summary>
        /// Names up to 206 count as real vertices; the end markers 207..210 do not.
        /// </summary>
        private const int LastRealVertexName = 206;
        /// <summary>
        /// End markers separate boundaries, regions, lands and whole positions in the text form.
        /// </summary>
        private const int BoundaryEndName = 207;
        private const int RegionEndName = 208;
        private const int LandEndName = 209;
        private const int PositionEndName = 210;
        private const char BoundaryEndChar = '.';
        private const char RegionEndChar = '|';
        private const char LandEndChar = '+';
        private const char PositionEndChar = '!';
        /// <summary>
        /// '*' marks a run of singleton boundaries, as in "0*3" for "0.0.0".
        /// </summary>
        private const char MultipleSingletonsNotationChar = '*';

        /// <summary>
        /// Name -1 matches none of the AddToBuilder branches, so it writes nothing.
        /// </summary>
        private const int InvalidName = -1;
        /// <summary>
        /// A connection exists only with a non-null boundary and an index other than -1, as
        /// IsConnected checks.
        /// </summary>
        private const int InvalidConnectedIndex = -1;

        public int Name { get; }
        /// <summary>
        /// The drawing boundary slot this vertex is tied to; ConnectedBoundary and ConnectedIndex
        /// read through it.
        /// </summary>
        public VertexIndex ConnectedVertex { get; }
        public Drawing.Boundary ConnectedBoundary { get => ConnectedVertex.ParentBoundary; }
        public int ConnectedIndex { get => ConnectedVertex.Index; }

        /// <summary>
        /// The end markers carry no connection.
        /// </summary>
        public static readonly Vertex BoundaryEndVertex = new Vertex(BoundaryEndName);
        public static readonly Vertex RegionEndVertex = new Vertex(RegionEndName);
        public static readonly Vertex LandEndVertex = new Vertex(LandEndName);
        public static readonly Vertex PositionEndVertex = new Vertex(PositionEndName);
        /// <summary>
        /// This is also the base that Create_1RegVertex and Create_2RegVertex rename, so their
        /// results start unconnected.
        /// </summary>
        public static Vertex InvalidVertex { get; } = new Vertex(InvalidName);

        /// <summary>
        /// Builds an unconnected vertex with a null boundary and index -1.
        /// </summary>
        private Vertex(int name) {
            Name = name;
            ConnectedVertex = new VertexIndex(null, InvalidConnectedIndex);
        }

        private Vertex(int name, VertexIndex connectedVertex) {
            Name = name;
            ConnectedVertex = connectedVertex;
        }

        /// <summary>
        /// Writes one vertex in text form; a letter index past the compact alphabet must use the
        /// parenthesised form, for example name 20 (index 16) becomes "m(16)".
        /// </summary>
        internal void AddToBuilder(StringBuilder builder, bool Use1RegCompact, bool Use2RegCompact) {
            if (Name == _0VertexName) {
                builder.Append(_0VertexChar);
                return;
            }
            else if (Name == _1VertexName) {
                builder.Append(_1VertexChar);
                return;
            }
            else if (Name == _2VertexName) {
                builder.Append(_2VertexChar);
                return;
            }
            else if (Name == _3VertexName) {
                builder.Append(_3VertexChar);
                return;
            }
            else if (Is1RegVertex()) {
                // With the compact flag set, the letter is 'a' plus its index, so name 6 becomes
                // 'c'. ForbidsUsing1RegCompact reports names whose index has no such letter.
                if (Use1RegCompact) {
                    builder.Append((char)(Name - First1RegionVertexName + First1RegionVertexChar));
                }
                else {
                    builder.Append(_1RegionExtensionChar);
                    builder.Append('(');
                    // Writes the index, as CreatePosition reads it back.
                    builder.Append((Name - First1RegionVertexName).ToString());
                    builder.Append(')');
                }
                return;
            }
            else if (Is2RegVertex()) {
                if (Use2RegCompact) {
                    // Name 105 (index 1) becomes 'B'.
                    builder.Append((char)(Name - First2RegionVertexName + First2RegionVertexChar));
                }
                else {
                    builder.Append(_2RegionExpansionChar);
                    builder.Append('(');
                    // Name 130 (index 26) becomes "n(26)".
                    builder.Append(Get_2RegVertex_Index().ToString());
                    builder.Append(')');
                }
                return;
            }
            else if (Name == BoundaryEndName) {
                builder.Append(BoundaryEndChar);
                return;
            }
            else if (Name == RegionEndName) {
                builder.Append(RegionEndChar);
                return;
            }
            else if (Name == LandEndName) {
                builder.Append(LandEndChar);
                return;
            }
            else if (Name == PositionEndName) {
                builder.Append(PositionEndChar);
                return;
            }
            else if (IsChild1Vertex()) {
                builder.Append(ChildVertex1Char);
                return;
            }
            else if (IsChild2Vertex()) {
                builder.Append(ChildVertex2Char);
                return;
            }
            else if (IsChild3Vertex()) {
                builder.Append(ChildVertex3Char);
                return;
            }
        }

        /// <summary>
        /// True for 1-region names of index 12 or more (names 16..103), which lie past 'l'. For
        /// example, name 16 has index 12 and forbids the compact form.
        /// </summary>
        internal bool ForbidsUsing1RegCompact() {
            return Name > First1RegionVertexName + (Last1RegionVertexChar - First1RegionVertexChar) && Name <= Last1RegionVertexName;
        }

        /// <summary>
        /// True for 2-region names of index 25 or more (names 129..203), which lie past 'Y'.
        /// </summary>
        internal bool ForbidsUsing2RegCompact() {
            return Name > First2RegionVertexName + (Last2RegionVertexChar - First2RegionVertexChar) && Name <= Last2RegionVertexName;
        }

        /// <summary>
        /// Orders non-letters by name, but treats letters only by kind: 1-region letters, then
        /// child letters, then 2-region letters, and any two letters of the same kind as equal.
        /// </summary>
        public int PseudoCompareTo(Vertex other) {
            int thisName = Name;
            int otherName = other.Name;

            // If either side is not a letter, plain name order decides, so a digit sorts before
            // any letter and an end marker after.
            if (!IsLetterVertex() || !other.IsLetterVertex()) {
                return thisName.CompareTo(otherName);
            }

            if (Is1RegVertex() && !other.Is1RegVertex()) return -1;
            else if (!Is1RegVertex() && other.Is1RegVertex()) return 1;
            else if (Is2RegVertex() && !other.Is2RegVertex()) return 1;
            else if (!Is2RegVertex() && other.Is2RegVertex()) return -1;
            else return 0;
        }

        /// <summary>
        /// Gives a total order by name alone, so unlike PseudoCompareTo, two letters of the same
        /// kind compare by their index.
        /// </summary>
        public int CompareTo(Vertex other) {
            int thisName = Name;
            int otherName = other.Name;

            if (thisName < otherName) return -1;
            else if (thisName > otherName) return 1;
            else return 0;
        }

        /// <summary>
        /// Parses a text position into lands of regions of boundaries of vertices, collecting into
        /// four lists and closing the lower ones whenever a separator arrives.
        /// </summary>
        internal static Position CreatePosition(string line) {
            // Runs like "0*3" are expanded first, so the loop below sees only single characters
            // and parenthesised indices.
            line = ExpandSingletons(line);
            // A line holding only '!' is the empty position, with no lands.
            if (line.Length == 1 && line[0] == PositionEndChar) {
                return new Position(new List<Land>());
            }
            List<Land> lands = new List<Land>();
            List<Region> regions = new List<Region>();
            List<Boundary> boundaries = new List<Boundary>();
            List<Vertex> vertices = new List<Vertex>();
            bool is1RegVertexBuild = false;
            bool is2RegVertexBuild = false;
            int vertexBuildIndex = 0;

            foreach (char lineChar in line) {
                // Inside an 'm(' or 'n(' form, '(' is skipped, digits build the index, ')' adds
                // the vertex, and any other character throws. For example, "m(16)" gives index 16
                // and name 20.
                if (is1RegVertexBuild || is2RegVertexBuild) {
                    if (lineChar == '(') continue;
                    if (lineChar == ')') {
                        Vertex builtVertex;
                        if (is1RegVertexBuild) {
                            // An index above 99 makes Create_1RegVertex throw.
                            builtVertex = Create_1RegVertex(vertexBuildIndex);
                        }
                        else {
                            builtVertex = Create_2RegVertex(vertexBuildIndex);
                        }

                        vertices.Add(builtVertex);
                        // Resets the state so the next form starts again from index 0.
                        is1RegVertexBuild = is2RegVertexBuild = false;
                        vertexBuildIndex = 0;
                    }
                    else if (lineChar >= '0' && lineChar <= '9') {
                        vertexBuildIndex = vertexBuildIndex * 10 + lineChar - '0';
                    }
                    else {
                        throw new Exception("Invalid position.");
                    }
                }
                else
                    switch (lineChar) {
                        // '.' ends the current boundary, '|' ends the boundary and its region, and
                        // '+' ends all three levels; a level that is empty adds nothing.
                        case BoundaryEndChar: {
                                CloseUpTo(ClosingLevel.BoundaryLevel, vertices, boundaries, regions, lands);
                                continue;
                            }
                        case RegionEndChar: {
                                CloseUpTo(ClosingLevel.RegionLevel, vertices, boundaries, regions, lands);
                                continue;
                            }
                        case LandEndChar: {
                                CloseUpTo(ClosingLevel.LandsLevel, vertices, boundaries, regions, lands);
                                continue;
                            }
                        case _0VertexChar: {
                                vertices.Add(Create_0Vertex());
                                continue;
                            }
                        case _1VertexChar: {
                                vertices.Add(Create_1Vertex());
                                continue;
                            }
                        case _2VertexChar: {
                                vertices.Add(Create_2Vertex());
                                continue;
                            }
                        case _3VertexChar: {
                                vertices.Add(Create_3Vertex());
                                continue;
                            }
                        // These characters carry no vertex and are skipped.
                        case ',':
                        case ChildVertex1Char:
                        case '/': {
                                continue;
                            }
                        // 'a'..'l' map straight to indices 0..11 and 'A'..'Y' to 0..24. 'm' and
                        // 'n' switch into the parenthesised form, and any other character is
                        // skipped.
                        default: {
                                if (lineChar >= First1RegionVertexChar && lineChar <= Last1RegionVertexChar) {
                                    vertices.Add(
                                        Create_1RegVertex(
                                            lineChar - First1RegionVertexChar
                                        )
                                    );
                                }
                                else if (lineChar >= First2RegionVertexChar && lineChar <= Last2RegionVertexChar) {
                                    vertices.Add(
                                        Create_2RegVertex(
                                            lineChar - First2RegionVertexChar
                                        )
                                    );
                                }
                                else if (lineChar == _1RegionExtensionChar) {
                                    is1RegVertexBuild = true;
                                }
                                else if (lineChar == _2RegionExpansionChar) {
                                    is2RegVertexBuild = true;
                                }

                                continue;
                            }
                    }
            }

            // Closes whatever is still open, so a trailing '+' is not required. For example,
            // "12.a|" gives one land with one region holding boundaries [1,2] and [a].
            CloseUpTo(ClosingLevel.LandsLevel, vertices, boundaries, regions, lands);
            return new Position(lands);
        }

        /// <summary>
        /// Closes levels from the bottom up: each level copies its list into a new parent and then
        /// clears it. A level that is empty is skipped, so ".." adds no empty boundary.
        /// </summary>
        private static void CloseUpTo(
            ClosingLevel closingLevel,
            List<Vertex> vertices,
            List<Boundary> boundaries,
            List<Region> regions,
            List<Land> lands
        ) {
            if (closingLevel >= ClosingLevel.BoundaryLevel && vertices.Count != 0) {
                boundaries.Add(
                    new Boundary(
                        new List<Vertex>(vertices)
                    )
                );
                vertices.Clear();
            }

            if (closingLevel >= ClosingLevel.RegionLevel && boundaries.Count != 0) {
                regions.Add(
                    new Region(
                        new List<Boundary>(boundaries),
                        false
                    )
                );
                boundaries.Clear();
            }

            if (closingLevel >= ClosingLevel.LandsLevel && regions.Count != 0) {
                lands.Add(
                    new Land(
                        new List<Region>(regions)
                    )
                );
                regions.Clear();
            }
        }

        /// <summary>
        /// The levels are declared from lowest to highest because CloseUpTo compares them with
        /// &gt;=.
        /// </summary>
        private enum ClosingLevel {
            BoundaryLevel, RegionLevel, LandsLevel
        }

        /// <summary>
        /// Includes child letters as well as 1-region and 2-region letters.
        /// </summary>
        public bool IsLetterVertex() {
            return Name >= FirstLetterName && Name <= LastLetterName;
        }

        public bool Is1RegVertex() {
            return Name >= First1RegionVertexName && Name <= Last1RegionVertexName;
        }

        public bool Is2RegVertex() {
            return Name >= First2RegionVertexName && Name <= Last2RegionVertexName;
        }

        public bool Is_0Vertex() {
            return Name == _0VertexName;
        }

        public bool Is_1Vertex() {
            return Name == _1VertexName;
        }

        public bool Is_2Vertex() {
            return Name == _2VertexName;
        }

        public bool IsChild1Vertex() {
            return Name == ChildVertex1Name;
        }

        public bool IsChild2Vertex() {
            return Name == ChildVertex2Name;
        }

        public bool IsChild3Vertex() {
            return Name == ChildVertex3Name;
        }

        public bool IsRealVertex() {
            return Name <= LastRealVertexName;
        }

        private enum ShorteningPattern {
            NoPattern, FirstSingleton, FirstBoundaryEnd, AnotherSingleton, AnotherBoundaryEnd
        }

        /// <summary>
        /// Compresses runs of singleton boundaries "0." into '0*' plus a count. A lone "0."
        /// followed by anything other than '0' stays as it is. For example, "0.0.0|" becomes "0*3|"
        /// and "0.0.1" becomes "0*2.1".
        /// </summary>
        internal static string ShortenSingletons(string line) {
            StringBuilder result = new StringBuilder(line.Length);
            ShorteningPattern currentPattern = ShorteningPattern.NoPattern;
            int anotherSingletonsCount = 0;
            foreach (char lineChar in line) {
                // The state records how far into a run the scan is. The first '0' is written at
                // once, while each following '.' is held back until the next character shows
                // whether the run goes on.
                if (currentPattern == ShorteningPattern.NoPattern && lineChar == _0VertexChar) {
                    currentPattern = ShorteningPattern.FirstSingleton;
                    anotherSingletonsCount = 1;
                    result.Append(lineChar);
                }
                else if (currentPattern == ShorteningPattern.NoPattern && lineChar != _0VertexChar) {
                    result.Append(lineChar);
                }
                else if (currentPattern == ShorteningPattern.FirstSingleton && lineChar == BoundaryEndChar) {
                    currentPattern = ShorteningPattern.FirstBoundaryEnd;
                }
                else if (currentPattern == ShorteningPattern.FirstSingleton && lineChar != BoundaryEndChar) {
                    currentPattern = ShorteningPattern.NoPattern;
                    anotherSingletonsCount = 0;
                    result.Append(lineChar);
                }
                else if (currentPattern == ShorteningPattern.FirstBoundaryEnd && lineChar == _0VertexChar) {
                    // The second singleton starts the run: '*' is written and the count starts at
                    // 2.
                    currentPattern = ShorteningPattern.AnotherSingleton;
                    anotherSingletonsCount = 2;
                    result.Append(MultipleSingletonsNotationChar);
                }
                else if (currentPattern == ShorteningPattern.FirstBoundaryEnd && lineChar != _0VertexChar) {
                    currentPattern = ShorteningPattern.NoPattern;
                    anotherSingletonsCount = 0;
                    result.Append(BoundaryEndChar);
                    result.Append(lineChar);
                }
                else if (currentPattern == ShorteningPattern.AnotherSingleton && lineChar == BoundaryEndChar) {
                    currentPattern = ShorteningPattern.AnotherBoundaryEnd;
                }
                else if (currentPattern == ShorteningPattern.AnotherSingleton && lineChar != BoundaryEndChar) {
                    // When the run ends inside a boundary, its count is written before the
                    // character.
                    currentPattern = ShorteningPattern.NoPattern;
                    result.Append(anotherSingletonsCount.ToString());
                    anotherSingletonsCount = 0;
                    result.Append(lineChar);
                }
                else if (currentPattern == ShorteningPattern.AnotherBoundaryEnd && lineChar == _0VertexChar) {
                    currentPattern = ShorteningPattern.AnotherSingleton;
                    anotherSingletonsCount++;
                }
                else if (currentPattern == ShorteningPattern.AnotherBoundaryEnd && lineChar != _0VertexChar) {
                    // When the run ends after a '.', the held '.' is restored after the count.
                    currentPattern = ShorteningPattern.NoPattern;
                    result.Append(anotherSingletonsCount.ToString());
                    result.Append(BoundaryEndChar);
                    result.Append(lineChar);
                }
            }

            // A run that ends the line still needs its count, so "0.0" gives "0*2".
            if (currentPattern == ShorteningPattern.AnotherSingleton) {
                result.Append(anotherSingletonsCount.ToString());
            }

            return result.ToString();
        }

        private enum ExpandingPattern {
            NoPattern, FirstSingletonFound, AsteriskFound
        }

        /// <summary>
        /// Reverses ShortenSingletons. A '0' is held until the next character; after a '*', the
        /// digits give the run length, and the run is written out once a non-digit arrives. For
        /// example, "0*3|" becomes "0.0.0|".
        /// </summary>
        internal static string ExpandSingletons(string line) {
            StringBuilder result = new StringBuilder();
            ExpandingPattern currentPattern = ExpandingPattern.NoPattern;
            int singletonsCount = 0;
            foreach (char lineChar in line) {
                if (currentPattern == ExpandingPattern.NoPattern && lineChar == _0VertexChar) {
                    currentPattern = ExpandingPattern.FirstSingletonFound;
                }
                else if (currentPattern == ExpandingPattern.NoPattern && lineChar != _0VertexChar) {
                    result.Append(lineChar);
                }
                else if (currentPattern == ExpandingPattern.FirstSingletonFound && lineChar != MultipleSingletonsNotationChar) {
                    result.Append(_0VertexChar);
                    result.Append(lineChar);
                    currentPattern = ExpandingPattern.NoPattern;
                }
                else if (currentPattern == ExpandingPattern.FirstSingletonFound && lineChar == MultipleSingletonsNotationChar) {
                    currentPattern = ExpandingPattern.AsteriskFound;
                }
                else if (currentPattern == ExpandingPattern.AsteriskFound && lineChar >= '0' && lineChar <= '9') {
                    singletonsCount = singletonsCount * 10 + lineChar - '0';
                }
                else {
                    ExpandZeroes(result, singletonsCount);
                    result.Append(lineChar);
                    currentPattern = ExpandingPattern.NoPattern;
                    singletonsCount = 0;
                }
            }

            // Flushes a '0' or a run that sits at the very end of the line.
            if (currentPattern == ExpandingPattern.FirstSingletonFound) {
                result.Append(_0VertexChar);
            }
            else if (currentPattern == ExpandingPattern.AsteriskFound) {
                ExpandZeroes(result, singletonsCount);
            }

            return result.ToString();
        }

        /// <summary>
        /// Writes n zeros joined by '.', with no trailing '.', so 3 gives "0.0.0"; a count of 0 or
        /// less writes nothing.
        /// </summary>
        private static void ExpandZeroes(StringBuilder builder, int numberOfZeroes) {
            if (numberOfZeroes <= 0) return;
            builder.Append(_0VertexChar);
            for (int zeroIndex = 1; zeroIndex < numberOfZeroes; zeroIndex++) {
                builder.Append(BoundaryEndChar);
                builder.Append(_0VertexChar);
            }
        }
        /// <summary>
        /// Same test as Is_0Vertex.
        /// </summary>
        public bool IsSingleton() {
            return Name == _0VertexName;
        }

        /// <summary>
        /// The child letters are the temporary ones, and 2-region renaming folds them into the
        /// 2-region range.
        /// </summary>
        public bool IsTempVertex() {
            return
                Name == ChildVertex1Name ||
                Name == ChildVertex2Name ||
                Name == ChildVertex3Name;
        }

        /// <summary>
        /// Name 3 is the vertex to which GetLives gives 0 lives.
        /// </summary>
        public bool IsDeadVertex() {
            return Name == _3VertexName;
        }

        public static Vertex Create_0Vertex() {
            return new Vertex(_0VertexName);
        }

        public static Vertex Create_1Vertex() {
            return new Vertex(_1VertexName);
        }

        public static Vertex Create_2Vertex() {
            return new Vertex(_2VertexName);
        }

        public static Vertex Create_3Vertex() {
            return new Vertex(_3VertexName);
        }

        public static Vertex Create_Child3Vertex() {
            return new Vertex(ChildVertex3Name);
        }

        /// <summary>
        /// Index 0 maps to the first name of the range; an index past the range throws.
        /// </summary>
        public static Vertex Create_1RegVertex(int index) {
            return InvalidVertex.Rename_1RegVertex(index);
        }

        public static Vertex Create_2RegVertex(int index) {
            return InvalidVertex.Rename_2RegVertex(index);
        }

        /// <summary>
        /// Indices 0..99 map to names 4..103, and index 100 or more throws. The connection is kept
        /// through WithName.
        /// </summary>
        public Vertex Rename_1RegVertex(int index) {
            if (index > Last1RegionVertexName - First1RegionVertexName) {
                throw new Exception("Out of 1-region names.");
            }
            int newVertexName = First1RegionVertexName + index;
            return WithName(newVertexName);
        }

        /// <summary>
        /// Indices 0..99 map to names 104..203, and index 100 or more throws.
        /// </summary>
        public Vertex Rename_2RegVertex(int index) {
            if (index > Last2RegionVertexName - First2RegionVertexName) {
                throw new Exception("Out of 2-region names.");
            }
            int newVertexName = First2RegionVertexName + index;
            return WithName(newVertexName);
        }

        /// <summary>
        /// Every rename goes through here, so the connection of the old vertex carries over.
        /// </summary>
        private Vertex WithName(int name) {
            return new Vertex(name, ConnectedVertex);
        }

        private int Get_2RegVertex_Index() {
            return Name - First2RegionVertexName;
        }

        public Vertex RenameTo_1Vertex() {
            return WithName(_1VertexName);
        }

        public Vertex RenameTo_2Vertex() {
            return WithName(_2VertexName);
        }

        public Vertex RenameTo_3Vertex() {
            return WithName(_3VertexName);
        }

        public Vertex RenameTo_Child1Vertex() {
            return WithName(ChildVertex1Name);
        }

        public Vertex RenameTo_Child2Vertex() {
            return WithName(ChildVertex2Name);
        }

        internal enum RenamingType { Rename1RegionVertices, Rename2RegionVertices }

        /// <summary>
        /// Rewrites matching letters of one boundary in place, giving each distinct old name the
        /// next free index in first-seen order. The mapping and counter are shared with the caller,
        /// so a land can be renamed across boundaries. For example, [c, A, c, b] under 1-region
        /// renaming becomes [a, A, a, b].
        /// </summary>
        private static void RenameBoundaryVertices(
            Boundary boundary,
            Dictionary<int, int> newNamesMapping,
            bool is1RegRenaming,
            ref int nextNameIndex
        ) {
            for (int index = 0; index < boundary.Vertices.Count; index++) {
                Vertex currentVertex = boundary.Vertices[index];
                // 2-region renaming also takes child letters, turning them into 2-region names.
                if ((is1RegRenaming && currentVertex.Is1RegVertex()) || (!is1RegRenaming && (currentVertex.Is2RegVertex() || currentVertex.IsTempVertex()))) {
                    int newNameIndex;
                    if (newNamesMapping.TryGetValue(currentVertex.Name, out int newNameIndexIfMapped)) {
                        newNameIndex = newNameIndexIfMapped;
                    }
                    else {
                        newNamesMapping.Add(currentVertex.Name, nextNameIndex);
                        newNameIndex = nextNameIndex++;
                    }

                    Vertex newVertex;
                    if (is1RegRenaming) {
                        newVertex = currentVertex.Rename_1RegVertex(newNameIndex);
                    }
                    else {
                        newVertex = currentVertex.Rename_2RegVertex(newNameIndex);
                    }

                    // Vertex is a struct, so the renamed value must be stored back into the list.
                    boundary.Vertices[index] = newVertex;
                }
            }
        }

        /// <summary>
        /// One mapping covers the whole land, so a letter seen in two boundaries gets the same new
        /// name in both; regions and boundaries are walked in list order.
        /// </summary>
        internal static void RenameLandVertices(Land land, RenamingType type) {
            Dictionary<int, int> newNamesMapping = new Dictionary<int, int>();
            bool is1RegRenaming = type == RenamingType.Rename1RegionVertices;

            int nextNameIndex = 0;
            foreach (Region region in land.Regions) {
                foreach (Boundary boundary in region.Boundaries) {
                    RenameBoundaryVertices(boundary, newNamesMapping, is1RegRenaming, ref nextNameIndex);
                }
            }
        }

        /// <summary>
        /// Uses a fresh mapping and counter on each call, so numbering starts at index 0 for this
        /// boundary alone.
        /// </summary>
        internal static void RenameBoundaryVertices(Boundary boundary, RenamingType type) {
            Dictionary<int, int> newNamesMapping = new Dictionary<int, int>();
            bool is1RegRenaming = type == RenamingType.Rename1RegionVertices;

            int nextNameIndex = 0;
            RenameBoundaryVertices(boundary, newNamesMapping, is1RegRenaming, ref nextNameIndex);
        }

        /// <summary>
        /// Turns every 1-region letter of the land into a 2-region letter whose index lies above
        /// all existing 2-region indices, so the new names do not clash with those already present.
        /// </summary>
        internal static void Rename1RegTo2RegVertices(Land land) {
            int minimum2RegVertexIndex = 0;
            // Finds the highest 2-region index in use plus one. With A and C present (indices 0
            // and 2), the new indices start at 3 whatever the order.
            foreach (Vertex vertex in land) {
                if (vertex.Is2RegVertex() && vertex.Get_2RegVertex_Index() >= minimum2RegVertexIndex) {
                    minimum2RegVertexIndex = vertex.Get_2RegVertex_Index() + 1;
                }
            }

            Dictionary<int, int> oldNameToNewNameIndex = new Dictionary<int, int>();
            foreach (Region region in land.Regions) {
                foreach (Boundary boundary in region.Boundaries) {
                    for (int index = 0; index < boundary.Vertices.Count; index++) {
                        Vertex vertex = boundary.Vertices[index];
                        if (vertex.Is1RegVertex()) {
                            int newRenameIndex;
                            // The entry is removed once its second occurrence is renamed, so
                            // occurrences are paired two at a time. With the start above, b, b
                            // becomes D, D.
                            if (oldNameToNewNameIndex.TryGetValue(vertex.Name, out int alreadyConvertedRename)) {
                                newRenameIndex = alreadyConvertedRename;
                                oldNameToNewNameIndex.Remove(vertex.Name);
                            }
                            else {
                                oldNameToNewNameIndex.Add(vertex.Name, minimum2RegVertexIndex);
                                newRenameIndex = minimum2RegVertexIndex;
                                minimum2RegVertexIndex++;
                            }
                            boundary.Vertices[index] = vertex.Rename_2RegVertex(newRenameIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lives of a sequence are 3, 2 or 1 for each vertex named 0, 1 or 2, plus one per pair of
        /// letters, rounded down. For example, [0, 1, a, a] gives 3 + 2 + 1 = 6, and a single
        /// unpaired letter adds nothing.
        /// </summary>
        internal static int GetSequenceLives(VerticesSequence sequence) {
            int lives = 0;
            int lettersCount = 0;
            foreach (Vertex vertex in sequence) {
                if (vertex.IsLetterVertex()) {
                    lettersCount++;
                }
                else if (vertex.Name == _0VertexName || vertex.Name == _1VertexName || vertex.Name == _2VertexName) {
                    lives += MaximumDegree - vertex.Name;
                }
            }

            lives += lettersCount / 2;
            return lives;
        }

        /// <summary>
        /// Scores one vertex: unlike GetSequenceLives, each letter counts a whole life, names 0, 1
        /// and 2 give 3, 2 and 1, and name 3 and the end markers give 0.
        /// </summary>
        internal int GetLives() {
            if (IsLetterVertex()) {
                return 1;
            }
            else if (Name <= _2VertexName) {
                return MaximumDegree - Name;
            }
            else {
                return 0;
            }
        }

        /// <summary>
        /// Without connections the copy is reset to unconnected; with them it keeps the same
        /// ConnectedVertex.
        /// </summary>
        public Vertex CreateDeepCopy(bool copyWithConnections = false) {
            if (copyWithConnections) {
                return new Vertex(Name, ConnectedVertex);
            }
            else {
                return new Vertex(Name);
            }
        }

        /// <summary>
        /// Keeps the same name, tied to slot boundaryIndex of drawingBoundary.
        /// </summary>
        public Vertex ToConnected(int boundaryIndex, Drawing.Boundary drawingBoundary) {
            return new Vertex(Name, new VertexIndex(drawingBoundary, boundaryIndex));
        }

        public Vertex ToConnected(VertexIndex vertexIndex) {
            return new Vertex(Name, vertexIndex);
        }

        /// <summary>
        /// Needs both a boundary and an index other than -1.
        /// </summary>
        public bool IsConnected() {
            return ConnectedBoundary != null && ConnectedIndex != InvalidConnectedIndex;
        }

        /// <summary>
        /// Matches when the index is equal and the boundary is the same object, not merely an equal
        /// one. This is an overload, so the default struct equality is unchanged.
        /// </summary>
        public bool Equals(VertexIndex index) {
            return ConnectedIndex == index.Index && object.ReferenceEquals(ConnectedBoundary, index.ParentBoundary);
        }
    }
}
