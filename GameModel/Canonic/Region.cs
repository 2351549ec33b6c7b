/*
 * Models a region as an ordered list of boundaries, each a sequence of vertices, and supplies the
 * canonical-form steps and child enumeration run on it. Enumeration flattens the boundaries into
 * one vertex stream, with a boundary end marker after each boundary and a region end marker last,
 * and comparison, merging and the dead test all walk that stream. Sort keeps the smaller of the
 * two orientations and sets ReversedOrientation to match. Compute1BoundaryChildren pairs the
 * children of one boundary with two-way splits of the other boundaries, while
 * Compute2BoundaryChildren pairs the children of two boundaries and hands over the rest unchanged.
 * The connected and new subclasses differ only in which type CreateDeepCopy rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace GameModel.Canonic
{
	[JsonObject(MemberSerialization.Fields)]
	public class Region : Structure<Boundary>, IDeepCopyable<Region>
	{
		/// <summary>
		/// The end marker that BuildString appends after the text of all boundaries.
		/// </summary>
		internal override Vertex StructureEndVertex => Vertex.RegionEndVertex;

		// Backing field with a type of mutable collection that allows Add/Clear/etc.
		internal List<Boundary> Boundaries
		{
			get => SubStructs;
			set => SubStructs = value;
		}

		/// <summary>
		/// Every orientation reversal flips this flag. When Sort restores the unreversed order it
		/// flips the flag back, so the flag ends as it was before Sort.
		/// </summary>
		public bool ReversedOrientation { get; private set; }

		
		/// <summary>
		/// Assumes the order of vertices in boundaries is the same as deduced from the escheresque string.
		/// </summary>
		/// <param name="boundaries">List of the boundaries</param>
		/// <param name="reversedOrientation">Direction of reading letters:
		///		- If ReversedOrientation == false then reading letters from left to right when printing (or default text mirroring);
		///		- If ReversedOrientation == true then reading letters from right to left (or printing mirrored text).</param>
		internal Region(List<Boundary> boundaries, bool reversedOrientation) : base(boundaries)
		{
			ReversedOrientation = reversedOrientation;
		}

		internal void DeleteDeadVertices(List<int> namesToDelete)
		{
			foreach(var b in Boundaries)
			{
				b.DeleteDeadVertices(namesToDelete);
			}
		}

		internal void DeleteEmptyBoundaries()
		{
			// Removes in place every boundary whose IsEmpty holds; the remaining boundaries keep
			// their relative order.
			Boundaries.RemoveAll((b) => b.IsEmpty());
		}

		internal void MergeBoundaries()
		{
			// Weights the whole vertex stream, end markers included: one for each 1-reg vertex and
			// twice the lives of any other vertex. The loop stops once the sum passes 6, since
			// only totals of 4 or 6 lead to a merge.
			int counter = 0;
			foreach (var v in this)
			{
				if (v.Is1RegVertex())
				{
					counter++;
				}
				else
				{
					counter += 2 * v.GetLives();
				}

				if (counter > 6)
				{
					break;
				}
			}

			// With a total of 4 or 6, all boundaries collapse into a single boundary; any other
			// total leaves the region unchanged.
			if (counter == 4 || counter == 6)
			{
				List<Vertex> mergedBoundary = new List<Vertex>();
				// Outside a ConnectedRegion, 1-reg vertices and 2-vertices are not kept. They are
				// counted at one and two units each and replaced by regCounter / 2 fresh
				// 2-vertices placed after the real vertices. Example: two 1-reg vertices and one
				// 2-vertex give regCounter 4, so two new 2-vertices are appended; an odd remainder
				// is dropped. Vertices that match none of the three tests are dropped.
				if (!(this is ConnectedRegion))
				{
					int regCounter = 0;
					foreach (var v in this)
					{
						if (v.Is1RegVertex())
						{
							regCounter++;
						}
						else if (v.Is_2Vertex())
						{
							regCounter += 2;
						}
						else if (v.IsRealVertex())
						{
							mergedBoundary.Add(v);
						}
					}

					for (int i = 0; i < regCounter / 2; i++)
					{
						mergedBoundary.Add(Vertex.Create_2Vertex());
					}
				}
				else
				{
					// A ConnectedRegion keeps its own vertex objects. 1-reg vertices are collected
					// once per Name, and later ones with the same Name are skipped; 2-vertices are
					// all kept. Both groups go after the real vertices.
					List<Vertex> leftovers1Reg = new List<Vertex>();
					List<Vertex> leftovers_2 = new List<Vertex>();
					foreach (var b in Boundaries)
					{
						foreach (var v in b.Vertices)
						{
							if (v.Is1RegVertex())
							{
								if (!leftovers1Reg.Any((x) => x.Name == v.Name))
								{
									leftovers1Reg.Add(v);
								}
							}
							else if (v.Is_2Vertex())
							{
								leftovers_2.Add(v);
							}
							else if (v.IsRealVertex())
							{
								mergedBoundary.Add(v);
							}
						}
					}

					// Renaming vertices to make sure patterns containing them are,
					// generally speaking, not symmetrical.
					foreach (var v in leftovers1Reg)
					{
						mergedBoundary.Add(v.RenameTo_2Vertex());
					}

					mergedBoundary.AddRange(leftovers_2);
				}

				// Clear empties each old boundary as well as the list, so mergedBoundary must
				// already hold every vertex it needs. Afterwards the region has exactly one
				// boundary.
				Clear();
				Boundaries.Add(new Boundary(mergedBoundary));
			}
		}

		/// <summary>
		/// Core method for orientation reversion.
		/// </summary>
		protected virtual void ReverseBoundaries()
		{
			// Reverses each boundary in place but leaves the order of the boundary list alone;
			// Sort sorts again afterwards.
			foreach (var b in Boundaries)
			{
				b.ReverseOrientation();
			}
			ReversedOrientation = !ReversedOrientation;
		}

		/// <summary>
		/// Restores the order of boundaries and actual orientation.
		/// </summary>
		/// <param name="boundaries"></param>
		protected void ReverseBackWithBoundaries(List<Boundary> boundaries)
		{
			// Takes the caller's list as the region's own storage. Flipping the flag undoes the
			// flip made by ReverseBoundaries.
			Boundaries = boundaries;
			ReversedOrientation = !ReversedOrientation;
		}

		private void SimpleSort()
		{
			// Each boundary is sorted internally first, so the list sort compares boundaries that
			// are already in their own sorted form.
			foreach (var b in Boundaries)
			{
				b.Sort();
			}
			Boundaries.Sort();
		}

		private Region SaveVerticesOrder()
		{
			// Snapshot of the sorted boundaries taken before reversal, made through
			// CreateShallowCopy, so that it can be put back if the unreversed form wins. The
			// orientation flag of this copy is never read.
			var boundariesCopy = new List<Boundary>(Boundaries.Count);
			foreach (var b in Boundaries)
			{
				boundariesCopy.Add(b.CreateShallowCopy());
			}
			return new Region(boundariesCopy, false);
		}

		internal void Sort()
		{
			SimpleSort();

			var savedVerticesOrder = SaveVerticesOrder();

			ReverseBoundaries();
			SimpleSort();

			// Keeps whichever orientation enumerates smaller under CompareTo; on a tie the
			// reversed form stays. Example: if the reversed stream compares greater, the saved
			// boundaries return and the flag goes back to its value before Sort.
			if (CompareTo(savedVerticesOrder) > 0)
			{
				ReverseBackWithBoundaries(savedVerticesOrder.Boundaries);
			}
		}

		internal bool IsDead()
		{
			// Counts one for each letter vertex and the lives of every other vertex in the stream,
			// end markers included. It reports a living region as soon as the count reaches 2, so
			// only a total of 0 or 1 makes the region dead.
			int counter = 0;
			foreach (var v in this)
			{
				if (v.IsLetterVertex())
				{
					counter++;
				}
				else
				{
					counter += v.GetLives();
				}

				if (counter >= 2)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Should be called with already shortened strings.
		/// </summary>
		internal void DistinguishVertices()
		{
			foreach (var b in Boundaries)
			{
				b.DistinguishVertices();
			}
		}

		internal void Rename1RegVertices()
		{
			foreach (var b in Boundaries)
			{
				if (b.Contains_1RegVertex())
				{
					b.Rename1RegVertices();
				}
			}
		}

		/// <summary>
		/// Returns the index of the last boundary in the run of singletons at the front of the
		/// list. It returns -1 when the list is empty or starts with a non-singleton. Example: [S,
		/// S, N] gives 1.
		/// </summary>
		private static int GetLastSingletonIndex(List<Boundary> boundaries)
		{
			int res = -1;
			while ((res + 1) < boundaries.Count && boundaries[res + 1].IsSingleton())
			{
				res++;
			}
			return res;
		}
		
		/// <summary>
		/// Steps one back from the last leading singleton, so [S, S, S, N] gives 1. A value of 0 or
		/// -1 is returned unchanged, so a single leading singleton gives 0.
		/// </summary>
		private int GetPenultimateSingletonIndex()
		{
			int lastSingleton = GetLastSingletonIndex(Boundaries);
			return lastSingleton > 0 ? lastSingleton - 1 : lastSingleton;
		}
		
		/// <summary>
		/// Takes singletons off the end of the list one at a time. n singletons give n + 1 pairs,
		/// from ({}, all) through ({last}, rest) to (all, {}), so 3 singletons give 4 pairs. Each
		/// pair gets fresh lists because both working lists keep changing. An empty input gives an
		/// empty result.
		/// </summary>
		private static List<(List<Boundary>, List<Boundary>)> PartitionSingletonBoundaries(List<Boundary> singletonBoundaries)
		{
			var res = new List<(List<Boundary>, List<Boundary>)>();

			// even in the case when partitioning does not exist
			// we need to output child
			if (singletonBoundaries.Count != 0)
			{
				var firstPartition = new List<Boundary>();
				var secondPartition = new List<Boundary>(singletonBoundaries);
				
				res.Add((new List<Boundary>(firstPartition), new List<Boundary>(secondPartition)));
				while (secondPartition.Count != 0)
				{
					firstPartition.Add(secondPartition[secondPartition.Count - 1]);
					secondPartition.RemoveAt(secondPartition.Count - 1);

					res.Add((new List<Boundary>(firstPartition), new List<Boundary>(secondPartition)));
				}
			}

			return res;
		}

		private static ulong SafePowerOfTwo(int n)
		{
			try
			{
				return 1ul << n;
			}
			catch (OverflowException)
			{
				throw new OverflowException("Power of two is too large.");
			}
		}

		// It is assumed that n is not so big to overwhelm  2^n  with an overflow
		private static ulong PowerOfTwo(int n)
		{
			return 1ul << n;
		}

		/// <summary>
		/// Partitions the set of distinguishable boundaries into ordered pairs of sets
		/// NOT CONTAINING SINGLETON BOUNDARIES.
		/// </summary>
		/// <param name="nonSingletonBoundaries"></param>
		/// <returns>List of tuples, the first tuple is ({}, AllBoundaries), second is (B, AllBoundaries^B), 
		/// the last is (AllBoundaries, {}) and so on - in general case.</returns>
		private static List<(List<Boundary>, List<Boundary>)> PartitionNonSingletonBoundaries(List<Boundary> nonSingletonBoundaries)
		{
			var res = new List<(List<Boundary>, List<Boundary>)>();

			if (nonSingletonBoundaries.Count != 0)
			{
				// First bundle presents subset of 2^n subsets of boundaries,
				// Second bundle describes the exact complement
				var firstBundle = new List<Boundary>();
				var secondBundle = new List<Boundary>();
				// Bit i of mask sends boundary i to the first bundle, otherwise to the second,
				// which yields 2^n pairs. Example with [a, b]: masks 0 to 3 give ({}, {a, b}),
				// ({a}, {b}), ({b}, {a}) and ({a, b}, {}). The bundles are reused, so each result
				// stores copies.
				for (ulong subsetsCount = SafePowerOfTwo(nonSingletonBoundaries.Count), mask = 0; mask < subsetsCount; mask++)
				{
					firstBundle.Clear();
					secondBundle.Clear();
					for (int i = 0; i < nonSingletonBoundaries.Count; i++)
					{
						if ((mask & PowerOfTwo(i)) == PowerOfTwo(i))
						{
							firstBundle.Add(nonSingletonBoundaries[i]);
						}
						else
						{
							secondBundle.Add(nonSingletonBoundaries[i]);
						}
					}
					res.Add((new List<Boundary>(firstBundle), new List<Boundary>(secondBundle)));
				}
			}
			return res;
		}

		private static List<(List<Boundary>, List<Boundary>)> PartitionBoundaries(List<Boundary> unusedBoundaries)
		{
			// With nothing left over there is still one pair of two empty lists, so each source
			// child still produces a region child.
			if (unusedBoundaries.Count == 0)
			{
				return new List<(List<Boundary>, List<Boundary>)>() { (new List<Boundary>(), new List<Boundary>()) };
			}

			var singletonBoundaries = new List<Boundary>();
			var nonSingletonBoundaries = new List<Boundary>();
			foreach (var b in unusedBoundaries)
			{
				if (b.IsSingleton())
				{
					singletonBoundaries.Add(b);
				}
				else
				{
					nonSingletonBoundaries.Add(b);
				}
			}

			var singletonPartitions = PartitionSingletonBoundaries(singletonBoundaries);
			var nonSingletonPartitions = PartitionNonSingletonBoundaries(nonSingletonBoundaries);
			
			// A helper returns an empty list only when it got no boundaries of its kind, so in
			// that case the other helper's list is used directly.
			if (singletonPartitions.Count == 0)
			{
				return nonSingletonPartitions;
			}

			if (nonSingletonPartitions.Count == 0)
			{
				return singletonPartitions;
			}

			// Otherwise every singleton split is combined with every non-singleton split, with
			// singletons first in each list, giving (s + 1) * 2^n pairs. Example: two singletons
			// and one other boundary give 3 * 2 = 6 pairs.
			var res = new List<(List<Boundary>, List<Boundary>)>();
			foreach (var single in singletonPartitions)
			{
				foreach (var nonsingle in nonSingletonPartitions)
				{
					var firstPartition = new List<Boundary>(single.Item1);
					firstPartition.AddRange(nonsingle.Item1);
					var secondPartition = new List<Boundary>(single.Item2);
					secondPartition.AddRange(nonsingle.Item2);
					res.Add((firstPartition, secondPartition));
				}
			}
			return res;
		}

		/// <summary>
		/// Compares position by position. Where both entries are singletons they count as equal
		/// whichever singletons they are; elsewhere the != operator decides.
		/// </summary>
		private static bool AreEqualPartition(List<Boundary> firstPartition, List<Boundary> secondPartition)
		{
			if (firstPartition.Count != secondPartition.Count)
			{
				return false;
			}

			for (int i = 0; i < firstPartition.Count; i++)
			{
				if (!(firstPartition[i].IsSingleton() && secondPartition[i].IsSingleton()))
				{
					if (firstPartition[i] != secondPartition[i])
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true if partitionings p1 = (p11, p12) and p2 = (p21, p22)
		/// are equal up to swapping p11 <=> p12, meaning that p11=p22 and p21=p12
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <returns></returns>
		private bool IsSymmetricalPartitioning((List<Boundary>, List<Boundary>) p1, (List<Boundary>, List<Boundary>) p2)
		{
			return AreEqualPartition(p1.Item1, p2.Item2) && AreEqualPartition(p1.Item2, p2.Item1);
		}

		/// <summary>
		/// Removes symmetrical partitionings to reduce the amount of outputted patterns.
		/// </summary>
		/// <param name="partitions"></param>
		private void DeleteSymmetricalPartitionings(List<(List<Boundary>, List<Boundary>)> partitions)
		{
			// When partition i mirrors a later one, i is removed and the loop tries the same index
			// again, so of each mirrored pair the later one survives. Example with singletons a
			// and b: ({}, {a, b}) mirrors ({b, a}, {}) and is removed, leaving ({b}, {a}) and ({b,
			// a}, {}).
			for (int i = 0; i < partitions.Count; i++)
			{
				for (int j = i + 1; j < partitions.Count; j++)
				{
					if (IsSymmetricalPartitioning(partitions[i], partitions[j]))
					{
						partitions.RemoveAt(i);
						i--;
						break;
					}
				}
			}
		}

		internal ulong EstimateChildrenNumber()
		{
			// Adds the product of lengths for every unordered pair of boundaries, then adds, for
			// each boundary, its length squared times 2^(count - 1) / 2. Example with lengths 2
			// and 3: the pair gives 6, then 4 * 2 / 2 and 9 * 2 / 2 add 4 and 9, for a total of
			// 19.
			ulong res = 0;
			for (int i = 0; i < Boundaries.Count; i++)
			{
				for (int j = i + 1; j < Boundaries.Count; j++)
				{
					// theoretical upper bound of derivatives
					// if someBoundary encircles O and ()-pair, then there are ways of joining vertices
					res += (ulong)(Boundaries[i].Vertices.Count * Boundaries[j].Vertices.Count);
				}
			}
			
			// XX counter
			if (Boundaries.Count != 0)
			{
				// Shift binds looser than subtraction, so this is 1 shifted left by Count - 1.
				ulong factorTwo = 1ul << Boundaries.Count - 1;
				foreach (var b in Boundaries)
				{
					ulong boundaryLength = (ulong)b.Vertices.Count;
					res += boundaryLength * boundaryLength * factorTwo / 2;
				}
			}
			return res;
		}

		internal (List<RegionSingleBoundaryChild>, List<RegionDoubleBoundaryChild>) ComputeChildren()
		{
			return (Compute1BoundaryChildren(), Compute2BoundaryChildren());
		}

		internal List<RegionSingleBoundaryChild> Compute1BoundaryChildren()
		{
			var res = new List<RegionSingleBoundaryChild>();

			// Of the leading singletons, only the last one serves as a source, and every boundary
			// after it serves too. With no leading singleton the scan starts at 0.
			int lastSingleton = GetLastSingletonIndex(Boundaries);
			if (lastSingleton == -1)
			{
				lastSingleton = 0;
			}

			var childrenBoundaries = new List<List<SingleBoundaryChild>>();
			for (int i = lastSingleton; i < Boundaries.Count; i++)
			{
				// GENERATE CHILDREN FROM BOUNDARIES i
				childrenBoundaries.Add(Boundaries[i].Compute1BoundaryChildren(this));
			}

			// For each source boundary, all other boundaries, leading singletons included, form
			// the list that gets split.
			var unusedBoundaries = new List<Boundary>();
			for (int idUsed = lastSingleton; idUsed < Boundaries.Count; idUsed++)
			{
				unusedBoundaries.Clear();
				for (int i = 0; i < Boundaries.Count; i++)
				{
					if (i != idUsed)
					{
						unusedBoundaries.Add(Boundaries[i]);
					}
				}

				// GENERATE REST OF BOUNDARIES
				var partitions = PartitionBoundaries(unusedBoundaries);
				// Mirrored splits are removed only when the source boundary is a singleton.
				if (Boundaries[idUsed].IsSingleton())
				{
					DeleteSymmetricalPartitionings(partitions);
				}

				// childrenBoundaries starts at lastSingleton, hence the offset. Each child is
				// paired with every remaining split, so children times splits region children are
				// added.
				foreach (var child in childrenBoundaries[idUsed - lastSingleton])
				{
					foreach (var partition in partitions)
					{
						res.Add(RegionSingleBoundaryChild.CreateChild(this, child, partition));
					}
				}
			}

			return res;
		}

		internal List<RegionDoubleBoundaryChild> Compute2BoundaryChildren()
		{
			var res = new List<RegionDoubleBoundaryChild>();

			// Pairs start at the second-to-last leading singleton, so two singletons can still be
			// paired with each other. With at most one leading singleton the scan starts at 0.
			int penultSingleton = GetPenultimateSingletonIndex();
			if (penultSingleton == -1)
			{
				penultSingleton = 0;
			}
			
			var childrenBoundaries = new List<List<DoubleBoundaryChild>>();
			for (int i = penultSingleton; i < Boundaries.Count; i++)
			{
				// GENERATE CHILDREN FROM BOUNDARIES i
				childrenBoundaries.Add(Boundaries[i].Compute2BoundaryChildren());
			}

			var unusedBoundaries = new List<Boundary>();
			for (int i = penultSingleton; i < Boundaries.Count; i++)
			{
				for (int j = i + 1; j < Boundaries.Count; j++)
				{	
					// The list is rebuilt for each pair (i, j) and holds every other boundary in
					// its original order.
					unusedBoundaries.Clear();
					for (int k = 0; k < Boundaries.Count; k++)
					{
						if (k != i && k != j)
						{
							unusedBoundaries.Add(Boundaries[k]);	
						}
					}

					foreach (var child1 in childrenBoundaries[i - penultSingleton])
					{
						foreach (var child2 in childrenBoundaries[j - penultSingleton])
						{
							// Every child of boundary i is paired with every child of boundary j.
							res.Add(RegionDoubleBoundaryChild.CreateChild(this, 
								child1, child2, unusedBoundaries));
						}
					}
				}
			}

			return res;
		}

		/// <summary>
		/// The base version returns a plain Region; the subclasses override it to keep their own
		/// type when copyWithConnections is set.
		/// </summary>
		public virtual Region CreateDeepCopy(bool copyWithConnections = false)
		{
			return new Region(Boundaries.CreateDeepCopy(copyWithConnections),
				ReversedOrientation);
		}
		
		public override IEnumerator<Vertex> GetEnumerator()
		{
			// The end markers make boundary limits visible to comparisons and counts. An empty
			// region yields only the region end marker.
			foreach (var b in Boundaries)
			{
				foreach (var v in b.Vertices)
				{
					yield return v;
				}
				yield return Vertex.BoundaryEndVertex;
			}
			yield return Vertex.RegionEndVertex;
		}

		public ConnectedRegion ToConnected(Drawing.Region region)
		{
			// The new region receives this region's list object itself, so changes to the boundary
			// list made through either region show in both.
			return new ConnectedRegion(Boundaries, region, ReversedOrientation);
		}
	}

	[JsonObject(MemberSerialization.Fields)]
	public sealed class ConnectedRegion : Region
	{
		/// <summary>
		/// When copying with connections, the same drawing-region reference is passed to the copy.
		/// </summary>
		public Drawing.Region ConnectedDrawingRegion { get; }

		internal ConnectedRegion(List<Boundary> boundaries, Drawing.Region connectedRegion, bool reversedOrientation) : base(boundaries, reversedOrientation)
		{
			ConnectedDrawingRegion = connectedRegion;
		}

		public override Region CreateDeepCopy(bool copyWithConnections = false)
		{
			var boundaries = Boundaries.CreateDeepCopy(copyWithConnections);
			// Without connections the copy becomes a plain Region and loses the drawing link.
			if (copyWithConnections)
			{
				return new ConnectedRegion(boundaries, ConnectedDrawingRegion, ReversedOrientation);
			}
			return new Region(boundaries, ReversedOrientation);
		}
	}

	internal class NewRegion : Region
	{
		internal NewRegion(List<Boundary> boundaries, bool reversedOrientation) : base(boundaries, reversedOrientation) { }

		/// <summary>
		/// NewRegion and its two subclasses keep their own type only when copying with connections;
		/// otherwise a plain Region is returned.
		/// </summary>
		public override Region CreateDeepCopy(bool copyWithConnections = false)
		{
			var boundaries = Boundaries.CreateDeepCopy(copyWithConnections);
			if (copyWithConnections)
			{
				return new NewRegion(boundaries, ReversedOrientation);
			}
			return new Region(boundaries, ReversedOrientation);
		}
	}

	internal sealed class NewMajorRegion : NewRegion
	{
		internal NewMajorRegion(List<Boundary> boundaries, bool reversedOrientation) : base(boundaries, reversedOrientation) { }

		public override Region CreateDeepCopy(bool copyWithConnections = false)
		{
			var boundaries = Boundaries.CreateDeepCopy(copyWithConnections);
			if (copyWithConnections)
			{
				return new NewMajorRegion(boundaries, ReversedOrientation);
			}
			return new Region(boundaries, ReversedOrientation);
		}
	}

	internal sealed class NewMinorRegion : NewRegion
	{
		internal NewMinorRegion(List<Boundary> boundaries, bool reversedOrientation) : base(boundaries, reversedOrientation) { }

		public override Region CreateDeepCopy(bool copyWithConnections = false)
		{
			var boundaries = Boundaries.CreateDeepCopy(copyWithConnections);
			if (copyWithConnections)
			{
				return new NewMinorRegion(boundaries, ReversedOrientation);
			}
			return new Region(boundaries, ReversedOrientation);
		}
	}
}
