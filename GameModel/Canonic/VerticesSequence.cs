/*
 * Defines the base types for vertex streams. Any sequence enumerates vertices and is ordered by a
 * two-stage comparison: first PseudoCompareTo over the common length, then a lexicographic pass
 * with CompareTo in which a proper prefix sorts first. Structure holds a list of smaller
 * sequences, passes clearing and adjacent-vertex deletion down to them, and builds its string by
 * joining their text and closing with its own end marker. ToString first scans every vertex to
 * decide whether the compact forms are allowed, then shortens singletons in the result.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace GameModel.Canonic
{
	[JsonObject(MemberSerialization.Fields)]
	public abstract class VerticesSequence : IEnumerable<Vertex>, IComparable<VerticesSequence>
	{
		internal abstract void Clear();

		internal abstract void DeleteAdjacentVertices();
		
		public abstract IEnumerator<Vertex> GetEnumerator();

		internal abstract void BuildString(StringBuilder builder, bool useCompact1Reg, bool useCompact2Reg);

		public int GetLives()
		{
			return Vertex.GetSequenceLives(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// For compatibility with some .Encircles
		/// </summary>
		/// <param name="enumerator1"></param>
		/// <param name="enumerator2"></param>
		/// <returns></returns>
		private static int PseudoCompare(IEnumerator<Vertex> enumerator1, IEnumerator<Vertex> enumerator2)
		{
			// Stops at the end of the shorter sequence and ignores any difference in length; once
			// the first enumerator is exhausted, && skips advancing the second.
			while (enumerator1.MoveNext() && enumerator2.MoveNext())
			{
				Vertex v1 = enumerator1.Current;
				Vertex v2 = enumerator2.Current;
				int res = v1.PseudoCompareTo(v2);
				if (res != 0)
				{
					return res;
				}
			}
			return 0;
		}

		public static int LexicographicalCompare(IEnumerator<Vertex> enumerator1, IEnumerator<Vertex> enumerator2)
		{
			bool moveNext1 = enumerator1.MoveNext(), moveNext2 = enumerator2.MoveNext();
			while (moveNext1 && moveNext2)
			{
				Vertex v1 = enumerator1.Current;
				Vertex v2 = enumerator2.Current;
				int res = v1.CompareTo(v2);
				if (res != 0)
				{
					return res;
				}
				moveNext1 = enumerator1.MoveNext();
				moveNext2 = enumerator2.MoveNext();
			}

			// When all compared elements match, the sequence that runs out first is smaller: [a,
			// b] against [a, b, c] gives -1.
			if (!moveNext1 && !moveNext2)
			{
				return 0;
			}
			else if (!moveNext1)
			{
				return -1;
			}

			return 1;
		}

		public int CompareTo(VerticesSequence other)
		{
			return Compare(this, other);
		}

		public static int Compare(IEnumerable<Vertex> verticesSequence1, IEnumerable<Vertex> verticesSequence2)
		{
			// Fresh enumerators are taken for each pass because the first pass consumes its pair.
			// The lexicographic pass runs only on a pseudo-tie.
			int res = PseudoCompare(verticesSequence1.GetEnumerator(), verticesSequence2.GetEnumerator());
			if (res != 0)
			{
				return res;
			}
			
			res = LexicographicalCompare(verticesSequence1.GetEnumerator(), verticesSequence2.GetEnumerator());
			return res;
		}

		internal bool Contains_1RegVertex()
		{
			foreach (var v in this)
			{
				if (v.Is1RegVertex())
				{
					return true;
				}
			}
			return false;
		}
	}

	[JsonObject(MemberSerialization.Fields)]
	public abstract class Structure<T> : VerticesSequence where T : VerticesSequence
	{
		protected List<T> SubStructs { get; set; }
		internal abstract Vertex StructureEndVertex { get; }

		internal Structure(List<T> subStructs)
		{
			SubStructs = subStructs;
		}

		internal override void Clear()
		{
			// Each substructure is emptied before the list is, so a substructure still referenced
			// elsewhere is emptied too.
			SubStructs.ForEach(t => t.Clear());
			SubStructs.Clear();
		}

		internal override void DeleteAdjacentVertices()
		{
			SubStructs.ForEach(t => t.DeleteAdjacentVertices());
		}

		internal override void BuildString(StringBuilder builder, bool useCompact1Reg, bool useCompact2Reg)
		{
			foreach (var b in SubStructs)
			{
				b.BuildString(builder, useCompact1Reg, useCompact2Reg);
			}

			// To avoid separate handling of the last vertex
			// we cut it here:
			if (builder.Length > 0)
			{
				builder.Length--;
			}

			StructureEndVertex.AddToBuilder(builder, useCompact1Reg, useCompact2Reg);
		}

		public override string ToString()
		{
			bool 
				useCompact1Reg = true,
				useCompact2Reg = true;
			// Both compact forms start allowed, and any vertex that forbids one turns it off. A
			// vertex that forbids the 1-reg form is not also tested for the 2-reg form.
			foreach (var v in this)
			{
				if (v.ForbidsUsing1RegCompact())
				{
					useCompact1Reg = false;
				}
				else if (v.ForbidsUsing2RegCompact())
				{
					useCompact2Reg = false;
				}
			}

			var builder = new StringBuilder();
			BuildString(builder, useCompact1Reg, useCompact2Reg);

			return Vertex.ShortenSingletons(builder.ToString());
		}
	}
}
