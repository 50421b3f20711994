/*
 * Checks LevelGenerator.FindInaccessibleNodes on small grids drawn as strings, where each string
 * is one x row, each character one y column and '#' an occupied node; the expected lists hold the
 * free nodes that can't be reached through side-by-side neighbours, in row order.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LevelGeneratorTests
{
    static FloorNode[,] Floor(params string[] rows)
    {
        // The grid takes its width from the first row, so all rows must be the same length.
        var nodes = new FloorNode[rows.Length, rows[0].Length];
        for (int x = 0; x < rows.Length; x++)
            for (int y = 0; y < rows[0].Length; y++)
                nodes[x, y] = new FloorNode(NodeType.Floor) { _occupied = rows[x][y] == '#' };
        return nodes;
    }

    static List<(int, int)> Inaccessible(FloorNode[,] nodes) =>
        new GameObject("generator").AddComponent<LevelGenerator>().FindInaccessibleNodes(nodes);

    [Fact]
    public void NodesWalledOffFromTheFirstFreeNodeAreInaccessible()
    {
        // The flood starts at (0,0); the wall of pillars cuts off the right-hand column.
        var result = Inaccessible(Floor(
            "..#.",
            "..#.",
            "###."));
        // Coordinates read (row, column); (2, 3) is free yet still cut off, because the pillars
        // block its only way left.
        Assert.Equal(new List<(int, int)> { (0, 3), (1, 3), (2, 3) }, result);
    }

    [Fact]
    public void DiagonalGapsDoNotConnectNodes()
    {
        var result = Inaccessible(Floor(
            ".#",
            "#."));
        // (0,0) and (1,1) touch only at a corner, so (1,1) stays unreached.
        Assert.Equal(new List<(int, int)> { (1, 1) }, result);
    }

    [Fact]
    public void AFullyOccupiedFloorHasNoInaccessibleNodes()
    {
        Assert.Empty(Inaccessible(Floor("##", "##")));
    }
}
