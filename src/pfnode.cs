/*
 * Stores a node id, the id it was reached from, and linked ids.
 */
using System.Collections.Generic;

public class pfnode
{
    public int id = 0;
    public int cameFrom = 0;

    public List<int> link;
}
