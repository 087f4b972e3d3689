/*
 * Stand-in for graclus, the graph clustering program that MeshView.ExtractPattern runs as
 *   .\data\graclus.exe -o ncut <graph file> <k>
 * It reads the graph in the METIS format graclus reads (first line: vertex count, edge count, 1 for edge weights;
 * line i: the neighbours of vertex i as "j w" pairs, j from 1) and writes the cluster of each vertex, 0 to k-1, a
 * line each, to "<graph file's name>.part.<k>" in the working folder, where the program reads it.
 * Like "-o ncut" it lowers the normalized cut, the sum over the clusters c of cut(c) / degree(c): from one cluster
 * per vertex it merges the two clusters whose merge lowers that sum most until k are left.
 * Built with gcc by graclus.targets into the program's data folder as graclus.exe.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static double term(double deg, double in) { return deg > 0 ? (deg - in) / deg : 0; }

int main(int argc, char **argv)
{
    const char *file = argv[argc - 2];
    int k = atoi(argv[argc - 1]), n, m, i, j, a, b;
    FILE *f = fopen(file, "r");
    char *line = NULL;
    size_t cap = 0;
    if (f == NULL || getline(&line, &cap, f) < 0 || sscanf(line, "%d %d", &n, &m) != 2) return 1;
    if (n <= 0) return 0; /* as graclus: nothing to do for an empty graph, and no file */
    /* L[a][b]: the weight between clusters a and b (inside a when a == b, both ways); D[a]: degree of a */
    double *L = calloc((size_t)n * n, sizeof(double)), *D = calloc(n, sizeof(double));
    int *label = malloc(n * sizeof(int)), *alive = malloc(n * sizeof(int)), left = n;
    for (i = 0; i < n && getline(&line, &cap, f) > 0; i++)
    {
        char *p = line, *q;
        double w;
        while ((j = (int)strtol(p, &q, 10)) > 0 && q != p)
        {
            w = strtod(q, &p);
            L[i * n + j - 1] += w;
            D[i] += w;
        }
    }
    fclose(f);
    for (i = 0; i < n; i++) label[i] = i, alive[i] = 1;
    while (left > k)
    {
        int ba = -1, bb = -1;
        double best = 0;
        for (a = 0; a < n; a++)
            for (b = a + 1; b < n; b++)
            {
                if (!alive[a] || !alive[b]) continue;
                double d = term(D[a] + D[b], L[a * n + a] + L[b * n + b] + 2 * L[a * n + b])
                           - term(D[a], L[a * n + a]) - term(D[b], L[b * n + b]);
                if (ba < 0 || d < best) best = d, ba = a, bb = b;
            }
        L[ba * n + ba] += L[bb * n + bb] + 2 * L[ba * n + bb];
        for (j = 0; j < n; j++)
            if (alive[j] && j != ba && j != bb) L[ba * n + j] = L[j * n + ba] = L[ba * n + j] + L[bb * n + j];
        D[ba] += D[bb];
        alive[bb] = 0;
        left--;
        for (i = 0; i < n; i++) if (label[i] == bb) label[i] = ba;
    }
    /* clusters numbered 0 .. k-1 in the order of their first vertex */
    int *number = malloc(n * sizeof(int)), next = 0;
    for (i = 0; i < n; i++) number[i] = -1;
    const char *name = strrchr(file, '/') ? strrchr(file, '/') + 1 : file;
    char out[4096];
    snprintf(out, sizeof out, "%s.part.%d", name, k);
    FILE *o = fopen(out, "w");
    for (i = 0; i < n; i++)
    {
        if (number[label[i]] < 0) number[label[i]] = next++;
        fprintf(o, "%d\n", number[label[i]]);
    }
    fclose(o);
    return 0;
}
