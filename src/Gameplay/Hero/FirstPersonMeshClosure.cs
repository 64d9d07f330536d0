/*
 * Closes the hole left after head triangles are cut from a mesh. It counts each welded edge in the
 * original triangles and in the kept body triangles. An edge used once by the body but at least
 * twice originally lies on the cut. Cut edges are chained by their welded start vertex into loops,
 * and each loop is capped with a triangle fan. The method returns the number of cap triangles and
 * throws on branching, crossing or open boundaries.
 */
using System;
using System.Collections.Generic;

namespace _Project.Develop.Runtime.Gameplay.Hero
{
    internal static class FirstPersonMeshClosure
    {
        public static int CloseNeck(
            int[][] originalTriangles, List<int>[] bodyTriangles, int[] weldedVertices)
        {
            // Keys are unordered welded pairs, so edge direction and duplicated seam vertices do
            // not matter.
            var allEdges = new Dictionary<(int, int), int>();
            var neckEdges = new Dictionary<(int, int), Edge>();
            for (int submesh = 0; submesh < originalTriangles.Length; submesh++)
            {
                int[] triangles = originalTriangles[submesh];
                for (int i = 0; i < triangles.Length; i += 3)
                    for (int edge = 0; edge < 3; edge++)
                    {
                        var key = Key(weldedVertices[triangles[i + edge]],
                            weldedVertices[triangles[i + (edge + 1) % 3]]);
                        allEdges.TryGetValue(key, out int count);
                        allEdges[key] = count + 1;
                    }

                List<int> body = bodyTriangles[submesh];
                for (int i = 0; i < body.Count; i += 3)
                    for (int edge = 0; edge < 3; edge++)
                    {
                        int start = body[i + edge];
                        int end = body[i + (edge + 1) % 3];
                        var key = Key(weldedVertices[start], weldedVertices[end]);
                        if (neckEdges.TryGetValue(key, out Edge item))
                            item.Count++;
                        else
                            neckEdges.Add(key, new Edge(start, end, submesh));
                    }
            }

            var cutEdges = new Dictionary<int, Edge>();
            foreach ((var key, Edge edge) in neckEdges)
            {
                // A count of 1 in the original marks a border of the source mesh, not the cut, so
                // it is skipped.
                if (edge.Count != 1 || allEdges[key] < 2)
                    continue;
                int start = weldedVertices[edge.Start];
                // Two cut edges leaving the same welded vertex would make the next step of the
                // walk ambiguous.
                if (cutEdges.ContainsKey(start))
                    throw new InvalidOperationException("Hero neck cut has a branching boundary.");
                cutEdges.Add(start, edge);
            }

            var closed = new HashSet<int>();
            int created = 0;
            foreach ((var start, Edge firstEdge) in cutEdges)
            {
                if (closed.Contains(start))
                    continue;

                var loop = new List<int>();
                Edge edge = firstEdge;
                int loopStart = start;
                // The walk follows cut edges end to start until it returns to the loop's first
                // vertex. A vertex already visited, in this loop or an earlier one, means the
                // boundary crosses itself.
                while (true)
                {
                    int vertex = weldedVertices[edge.Start];
                    if (!closed.Add(vertex))
                        throw new InvalidOperationException("Hero neck cut has an intersecting boundary.");

                    loop.Add(edge.Start);
                    int end = weldedVertices[edge.End];
                    if (end == loopStart)
                        break;
                    if (!cutEdges.TryGetValue(end, out edge))
                        throw new InvalidOperationException("Hero neck cut does not form a closed loop.");
                }

                // All cap triangles go to the first edge's submesh.
                List<int> body = bodyTriangles[firstEdge.SubMesh];
                // This fans from loop[0]: a 5-vertex loop adds (0,2,1), (0,3,2), (0,4,3). The
                // reversed order makes each shared edge run opposite to the body triangle's,
                // keeping the winding consistent. Loops of under 3 vertices add nothing.
                for (int i = 1; i + 1 < loop.Count; i++)
                {
                    body.Add(loop[0]);
                    body.Add(loop[i + 1]);
                    body.Add(loop[i]);
                    created++;
                }
            }
            return created;
        }

        /// <summary>
        /// Orders the pair so (a,b) and (b,a) give the same key.
        /// </summary>
        private static (int, int) Key(int a, int b) => a < b ? (a, b) : (b, a);

        private sealed class Edge
        {
            public readonly int Start;
            public readonly int End;
            public readonly int SubMesh;
            /// <summary>
            /// Counts the body triangles using this welded edge, starting at 1 for the one that
            /// created it.
            /// </summary>
            public int Count = 1;

            public Edge(int start, int end, int subMesh)
            {
                Start = start;
                End = end;
                SubMesh = subMesh;
            }
        }
    }
}
