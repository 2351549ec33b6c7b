using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using GameModel.Canonic;

namespace GameModel.Drawing
{
    /// <summary>
    /// Every field is serialized, private ones included, unless marked JsonIgnore. So an edge still
    /// being drawn and the lazily built synchronizer are not saved.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class Position
    {
        //====================================== Konstruktor ======================================

        /// <summary>
        /// Vytvoří pozici, která má patřičný počet počáteční vrcholů. 
        /// </summary>
        /// <param name="verticesNumber"> - počet startovních vrcholů</param>
        public Position(int verticesNumber)
        {
            //Vytvoření vnějšího regu
            OuterRegion = new Region(this);

            //Rozmístění startovních vrcholů
            DeployStartingVertices(verticesNumber);

            // The redrawer must exist before Redraw is called, because Redraw forwards to it.
            graphRedrawer = new PositionRedrawer(this);
            Redraw();

            // The canonical copy is built from the finished starting position, after the vertices,
            // edges and outer boundaries exist. Later changes reach it only through Synchronize.
            CanonicPosition = Canonic.Position.CreatePosition(this);

            initialSpotsNumber = verticesNumber;
            sbMovesNumber = 0;
            dbMovesNumber = 0;
        }

        /// <summary>
        /// Spots are spaced evenly on a circle of radius 0.35 around the centre. With 4 spots the
        /// angles are 0, π/2, π and 3π/2, so the first spot sits at (0.85, 0.5). With 0 spots the
        /// loop never runs.
        /// </summary>
        private void DeployStartingVertices(int verticesNumber)
        {
            RelativePoint circleMiddle = new RelativePoint(0.5, 0.5);
            RelativeValue circleRadius = new RelativeValue(0.35);
            double angleStep = 2 * Math.PI / verticesNumber;
            double angle = 0;

            for (int i = 0; i < verticesNumber; i++)
            {
                RelativePoint point;
                // A single spot goes in the centre rather than on the circle.
                if (verticesNumber == 1)
                {
                    point = circleMiddle;
                }
                else
                {
                    point = new RelativePoint
                        (
                            circleMiddle.X + Math.Cos(angle) * circleRadius.Value,
                            circleMiddle.Y + Math.Sin(angle) * circleRadius.Value
                        );
                }

                GameVertex vertex = new GameVertex(point, GameVertex.VertexType.SingleVertex);
                // Each starting spot gets a loop edge that starts and ends at itself, with no
                // inner vertices. That loop is the spot's own boundary inside the outer region.
                Edge edge = new Edge(vertex, new Vertex[] { }, vertex);
                AddVertex(vertex);
                AddEdge(edge);

                OuterRegion.AddBoundary(new Boundary(new List<IEdge>() { edge }));

                // The angle is kept within [0, 2π).
                angle = (angle + angleStep) % (2 * Math.PI);
            }
        }


        //====================================== Vertices ======================================

        private readonly List<Vertex> vertices = new List<Vertex>();
        /// <summary>
        /// Every game vertex is also in vertices, but not every vertex is a game vertex.
        /// </summary>
        private readonly List<GameVertex> gameVertices = new List<GameVertex>();

        public IReadOnlyCollection<Vertex> Vertices => vertices;
        public IReadOnlyCollection<GameVertex> GameVertices => gameVertices;

        /// <summary>
        /// Přidá daný vrchol do kolekce všech vrcholů. <br/>
        /// <b> Předpokládá, že vrchol nebyl ještě v této pozici přidán. </b>
        /// </summary>
        /// <param name="vertex"> - vrchol k přidání </param>
        internal void AddVertex(Vertex vertex)
        {
            vertices.Add(vertex);
        }

        /// <summary>
        /// Přidá daný vrchol do kolekce všech vrcholů a do kolekce vrcholů pro hraní. <br/>
        /// <b> Předpokládá, že vrchol nebyl ještě v této pozici přidán (ani do gameVertices, ani do vertices). </b>
        /// </summary>
        /// <param name="vertex"> - vrchol k přidání </param>
        internal void AddVertex(GameVertex vertex)
        {
            AddVertex((Vertex)vertex);
            gameVertices.Add(vertex);
        }


        //====================================== Edges ======================================

        private readonly List<Edge> edges = new List<Edge>();

        public IReadOnlyCollection<Edge> Edges => edges;

        /// <summary>
        /// Přidá danou hranu do kolekce všech hran. <br/>
        /// <b> Předpokládá, že hrana nebyla ještě v této pozici přidána. </b>
        /// </summary>
        /// <param name="edge"> - hrana k přidání </param>
        internal void AddEdge(Edge edge)
        {
            edges.Add(edge);
        }


        //====================================== OuterRegion ======================================

        /// <summary> Obsahuje celou pozici (a všechny vrcholy, které se v ní nachází). </summary>
        internal Region OuterRegion { get; }



        //====================================== MovesNumber ======================================

        private int initialSpotsNumber;
        private int dbMovesNumber;
        private int sbMovesNumber;

        /// <summary> Vrací počet počátečních vrcholů, počet SB tahů a počet DB tahů. </summary>
        public (int, int, int) GetBasicCharacterization() => (initialSpotsNumber, sbMovesNumber, dbMovesNumber);


        //====================================== GameVertexRadius ======================================

        private const int verticesNumberToDecreaseSizes = 40;

        /// <summary> Poloměr bodů pro hraní (relativně k šířce okna). </summary>
        public RelativeValue GameVertexRadius => new RelativeValue(0.028 - 0.0005 
            * (GameVertices.Count < verticesNumberToDecreaseSizes ? GameVertices.Count : verticesNumberToDecreaseSizes));


        //====================================== EdgeWidth ======================================

        /// <summary> Poloměr hran (relativně k šířce okna). </summary>
        public RelativeValue EdgeWidth => new RelativeValue(0.023 - 0.0004 
            * (GameVertices.Count < verticesNumberToDecreaseSizes ? GameVertices.Count : verticesNumberToDecreaseSizes));



        //====================================== EdgeLength ======================================

        internal void ShortenEdges() => edges.ForEach(e => e.Shorten(vertices, true, EdgeLength, 1));
        /// <summary>
        /// Sizes shrink as spots are added and stop shrinking at 40 spots. Here 10 spots give 0.045
        /// - 0.008 = 0.037, and 40 or more give 0.013. The radius works the same way: 10 spots give
        /// 0.023, and 40 or more give 0.008. Edge width bottoms out at 0.007.
        /// </summary>
        public RelativeValue EdgeLength => new RelativeValue(0.045 - 0.0008
            * (GameVertices.Count < verticesNumberToDecreaseSizes ? GameVertices.Count : verticesNumberToDecreaseSizes));
        internal void ShortenEdge(Edge edge)
        {
            // The edge's own inner vertices are added to the candidates, since they may not be in
            // vertices yet.
            var availableVertices = Vertices.Union(edge.InnerVertices).ToList();

            edge.Shorten(availableVertices, false, EdgeLength, 2);
        }

        /// <summary>
        /// Subdivision uses 1.8 edge lengths by default.
        /// </summary>
        internal void SubdivideEdges(double ratio = 1.8) => edges.ForEach(e => e.Subdivide(vertices, ratio * EdgeLength));
        internal void SubdivideEdge(Edge edge, double ratio = 1.8) => edge.Subdivide(null, ratio * EdgeLength);


        //====================================== Moves ======================================
        internal void SBMoveAdded() => sbMovesNumber++;
        internal void DBMoveAdded() => dbMovesNumber++;

        /// <summary>
        /// Provede patřičnou aktualizaci hodnot lives u všech bodů, které mají lives rovné 1, 
        /// ve všech pojmenovaných oblastech, které daný bod obsahují.
        /// </summary>
        internal void RecountDeadVertices()
        {
			// A spot with one life left stays alive only if some region also holds another spot
			// that still has a life. Otherwise its last life can never be used and it drops to 0.
			// Spots with other life counts are not touched.
			foreach (GameVertex vertex in gameVertices)
			{
				if (vertex.Lives == 1)      //If není nutný - uvědomění si zabere jen malý zlomek času recountu jednoho vrcholu
				{
					// The region list is rebuilt for each spot that has one life.
					var regions = GetRegions();
					bool sharesRegion = false;

					foreach (var region in regions)
					{
						var vertices = region.GetGameVertices();

						bool regionContainsVertex = false;
						bool regionContainsOtherLivingVertex = false;
						foreach (var innerVertex in vertices)
						{
							if (innerVertex == vertex)
							{
								regionContainsVertex = true;
							}
							else if(innerVertex.Lives > 0)
							{
								regionContainsOtherLivingVertex = true;
							}
						}

						if (regionContainsVertex && regionContainsOtherLivingVertex)
						{
							sharesRegion = true;
							break;
						}
					}

					if (!sharesRegion)
					{
						vertex.Lives = 0;
					}
				}
			}
		}

        //====================================== Vykreslování ======================================

		#region

        private readonly PositionRedrawer graphRedrawer;

        /// <summary>
        /// Both calls forward to the redrawer made in the constructor.
        /// </summary>
        public void Redraw() => graphRedrawer.Redraw();
        public void RedrawEdge(Edge edge) => graphRedrawer.RedrawEdge(edge);

		#endregion


        //====================================== Ve hře ======================================

        #region

        public bool IsGameOver()
        {
            // With no game vertices at all, the game counts as over.
            foreach (var gameVertex in gameVertices)
            {
                if (gameVertex.Lives > 0)
                    return false;
            }
            return true;
        }

        public int GetTotalLivesNumber()
        {
            // This assumes three lives for each starting spot, minus one for each move of either
            // kind. With 4 spots, 2 SB moves and 1 DB move, the total is 12 - 3 = 9.
            return initialSpotsNumber * GameVertex.SingletonVertexInitialLives - sbMovesNumber - dbMovesNumber;
        }

        #endregion


        //====================================== Přidávání hran ======================================

        #region

        [JsonIgnore]
        private Edge drawnEdge;

        /// <summary>
        /// Only one edge can be drawn at a time. The starting spot pays its life when drawing
        /// starts, and CancelEdgeDrawing gives that life back.
        /// </summary>
        public Edge StartEdgeDrawing(GameVertex startingVertex, Edge.EdgeType type)
        {
            if (drawnEdge != null)
            {
                // The check comes before the life is taken, so a rejected call changes no lives.
                throw new InvalidOperationException("There is already another edge drawing in process.");
            }
            if (startingVertex.Lives < 1)
            {
                throw new InvalidOperationException("StartingVertex does not have enough lives.");
            }

            startingVertex.Lives--;

            drawnEdge = new Edge(startingVertex, Array.Empty<Vertex>(), null, type);
            return drawnEdge;
        }

        public void CancelEdgeDrawing()
        {
            if (drawnEdge == null)
            {
                throw new InvalidOperationException("There is no edge drawing in process.");
            }

            drawnEdge.StartingVertex.Lives++;
            drawnEdge = null;
        }

        /// <summary>
        /// Přidá do daného regionu hranu, která je v právě rozkreslována. Tu pak už nelze měnit. <br/>
        /// Došlo-li by k přidávání vrcholu do ní, vzniká nová právě rozkreslovaná hrana. <br/> 
        /// </summary>
        /// <returns> Seznam <see cref="SmallEdge"/> nově přidané. </returns>
        /// <exception cref="System.InvalidOperationException"> Pokud aktuálně není v žádném regionu
        /// hrana rozkreslována nebo endingVertex nebo startingVertex nejsou v daném regionu obsaženy. </exception>
        public IEnumerable<SmallEdge> FinishEdgeDrawing(Region surroundingRegion, GameVertex endingVertex, bool insertMiddleVertex)
        {
            // All checks run before the ending spot loses a life, so any exception leaves the
            // lives as they were.
            if (drawnEdge == null)
            {
                throw new InvalidOperationException("There is no edge drawing in process.");
            }
            if (!surroundingRegion.ContainsGameVertex(drawnEdge.StartingVertex) 
                || !surroundingRegion.ContainsGameVertex(endingVertex))
            {
                throw new InvalidOperationException("It is not possible to make such an edge in the given region.");
            }
            // If the edge ends where it started, the spot pays twice: once in StartEdgeDrawing and
            // once here.
            if (endingVertex.Lives < 1)
            {
                throw new InvalidOperationException("EndingVertex does not have enough lives.");
            }

            endingVertex.Lives--;

            drawnEdge.EndingVertex = endingVertex;

            // The edge is completed and added to the region before its small edges are read and
            // the drawing state is cleared.
            surroundingRegion.AddDrawingEdge(drawnEdge, insertMiddleVertex);

            var ret = drawnEdge.GetSmallEdges();
            // After this, a new drawing can start.
            drawnEdge = null;
            return ret;
        }

        /// <summary>
        /// Requires an edge to be in progress. Inner vertices are added in drawing order.
        /// </summary>
        public void AddVertexToDrawnEdge(Vertex vertex)
        {
            if (drawnEdge == null)
            {
                throw new InvalidOperationException("There is no edge drawing in process.");
            }

            drawnEdge.AddInnerVertex(vertex);
        }

        /// <summary>
        /// Requires an edge to be in progress. It trims the drawn edge back to the given vertex.
        /// </summary>
        public void RemoveAllFromDrawnEdgeToVertex(Vertex vertex)
        {
            if (drawnEdge == null)
            {
                throw new InvalidOperationException("There is no edge drawing in process.");
            }

            drawnEdge.RemoveAllToVertex(vertex);
        }
        #endregion


        //====================================== Přídávání hran ve vytříděném pořadí ======================================

        #region


        /// <summary>
        /// Aktualizuje stav všech vrcholů, zda jsou zaměřeny. <br/>
        /// Zda jsou tedy vrcholy ve vzdálenosti <see cref="GameVertexRadius"/> od zadané pozice.
        /// </summary>
        /// <param name="position"> Pozice provedení tachu. </param>
        /// <returns> <c>True</c>, pokud nějaký vrchol změnil stav zaměirovnosti oproti předchozímu stavu. </returns>
        public bool UpdateFocusedVertices(RelativePoint position)
        {
            bool anyVertexChanged = false;

            foreach (GameVertex gameVertex in GameVertices)
            {
                // The distance test is inclusive, so a point exactly one radius away counts as
                // focused. The radius depends on the current number of spots.
                bool currentlyFocused = position.DistanceFrom(gameVertex.Point).Value <= GameVertexRadius.Value;

                if (currentlyFocused != gameVertex.Focused)
                {
                    gameVertex.Focused = currentlyFocused;
                    anyVertexChanged = true;
                }
            }

            // Callers can use this flag to skip a redraw when nothing changed.
            return anyVertexChanged;
        }


        /// <summary>
        /// Všechny vrcholy v této pozici přestanou být zaměřeny.
        /// </summary>
        public void CancelVerticesFocus()
        {
            foreach (GameVertex gameVertex in GameVertices)
            {
                gameVertex.Focused = false;
            }
        }


        /// <summary>
        /// Vrátí intervaly, které tvoří právě rozkreslovanou hranu. Mohou být později prodlouženy,
        /// až bude finalizován poslední vrchol.
        /// </summary>
        /// <returns> Pokud je nějaká hrana právě rozkreslována, jsou vráceny její <c>SmallEdge</c>. 
        /// Jinak je vráceno <c>null</c>. </returns>
        public IEnumerable<SmallEdge> GetDrawnEdgeSmallEdges()
        {
            // Returns null, not an empty sequence, when nothing is being drawn.
            return drawnEdge?.GetSmallEdges();
        }


        /// <summary>
        /// Vrací typ hrany, která je právě rozkreslovaná. <br/> 
        /// Pokud žádná hrana není právě rozkreslována, je vyhozena výjimka <see cref="System.InvalidOperationException"/>.
        /// </summary>
        public Edge.EdgeType GetDrawnEdgeType()
        {
            // Requires an edge to be in progress.
            if (drawnEdge == null)
            {
                throw new InvalidOperationException("There is no edge drawing in progress.");
            }

            return drawnEdge.Type;
        }
        #endregion


        //====================================== Nálezy mimo oblast kreslení ======================================

        #region

        /// <summary>
        /// Přidá hranu do regionu, ve kterém leží její první vnitřní vrchol (nebo střed mezi koncovými vrcholy). <br/>
        /// Koncovým vrcholům ubere po jednom životu.
        /// </summary>
        public void AddDrawingEdge(Edge edge, bool insertMiddleVertex)
        {
            RelativePoint middlePoint;

            // The region is located from the first inner vertex. An edge with no inner vertices is
            // located from the midpoint of its two end spots.
            if (edge.InnerVertices.Count != 0)
            {
                middlePoint = edge.InnerVertices[0].Point;
            }
            else
            {
                middlePoint = new RelativePoint
                (
                    (edge.StartingVertex.Point.X + edge.EndingVertex.Point.X) / 2,
                    (edge.StartingVertex.Point.Y + edge.EndingVertex.Point.Y) / 2
                );
            }

            // The region is looked up before any lives are changed.
            Region region = GetPointsRegion(middlePoint);

            // Unlike the step-by-step drawing, this path takes both end lives here, at once. An
            // edge from a spot to itself takes two lives from that spot.
            edge.StartingVertex.Lives--;
            edge.EndingVertex.Lives--;

            region.AddDrawingEdge(edge, insertMiddleVertex);
        }

        #endregion

        //====================================== Region ======================================
		#region
        public Region GetPointsRegion(RelativePoint point) => OuterRegion.GetPointsRegion(point);
        #endregion

        //====================================== Canonic ======================================

        #region

        /// <summary>
        /// Vrátí hlubokou kopii kanonické pozice. <br/>
        /// Kanonická pozice je synchronizována s <see cref="Position"/>.
        /// </summary>
        public Canonic.Position GetCanonicPosition() => CanonicPosition.CreateDeepCopy(true);

        /// <summary>
        /// Instancí třídy <see cref="StructuresSynchronizer"/> jsou provedeny odpovídající synchronizace <c>CanonicPosition</c>.
        /// </summary>
        internal StructuresSynchronizer Synchronizer
        {
            // The synchronizer is created on first use. Because it is not serialized, after
            // loading it is rebuilt over the loaded canonical position.
            get
            {
                if (synchronizer == null)
                {
                    synchronizer = new StructuresSynchronizer(CanonicPosition);
                }

                return synchronizer;
            }
        }
        /// <summary>
        /// Both kinds of sync info go through the same synchronizer instance.
        /// </summary>
        internal void Synchronize(DBSyncInfo info) => Synchronizer.Synchronize(info);
        internal void Synchronize(SBSyncInfo info) => Synchronizer.Synchronize(info);

        /// <summary>
        /// Canonic pozice daná <c>Position</c>.
        /// </summary>
        internal Canonic.Position CanonicPosition { get; }

        /// <summary>
        /// Not serialized, so after loading it starts as null and the getter rebuilds it.
        /// </summary>
        [JsonIgnore]
        private StructuresSynchronizer synchronizer;
        #endregion

        //====================================== ToString() ======================================

        /// <summary>
        /// Textová reprezentace <see cref="OuterRegion">vnějšího regionu</see>.
        /// </summary>
        public override string ToString() => OuterRegion.ToString();

        //====================================== Iterátory ======================================

        /// <summary>
        /// Vrací všechny <c>SmallEdge</c> hran této pozice. Až jednou pro každou hranu.
        /// </summary>
        internal IEnumerable<SmallEdge> GetSmallEdges()
        {
            foreach (var edge in edges)
            {
                foreach (var smallEdge in edge.GetSmallEdges())
                {
                    yield return smallEdge;
                }
            }
        }

        /// <summary>
        /// Vrací všechny regiony pozice. Až jednou pro každý.
        /// </summary>
        public IEnumerable<Region> GetRegions()
        {
            // The outer region comes first, followed by the regions nested in it.
            yield return OuterRegion;

            foreach (var region in OuterRegion.GetRegions())
            {
                yield return region;
            }
        }
    }
}
