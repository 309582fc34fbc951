/* The program's own native code that Module1 calls: the base part of every object and line output. */
#include <unistd.h>

typedef struct BRANCH { int id; } BRANCH;

typedef struct OBJET {
    char header[8];
    int frame;             /* nonzero: a frame is drawn */
    int branchCount;
    BRANCH branches[480];
    int width;
    int height;
    char rest[6432 - 1944];
} OBJET;

OBJET *AssignObjet(OBJET *target, const OBJET *source)
{
    *target = *source;
    return target;
}

int GetBranchCount(const OBJET *objet)
{
    return objet->branchCount;
}

BRANCH *GetBranch(OBJET *objet, int index)
{
    return &objet->branches[index];
}

int GetBranchId(const BRANCH *branch)
{
    return branch->id;
}

/* Writes the UTF-16 units of text, terminator left out, to the file descriptor fp. */
int LMwrite(int fp, const unsigned short *text)
{
    size_t length = 0;
    while (text[length] != 0)
        length++;
    return (int)write(fp, text, length * sizeof *text);
}
