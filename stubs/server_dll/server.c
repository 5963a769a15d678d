/* Stand-in for the book's native server (server_dll): searches the sample book book.txt,
   one entry a line: parent chapter ID|link|title|text. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>

typedef struct
{
    unsigned parent;
    char url[64], title[256], text[1024], index[1281];
} Entry;

typedef struct
{
    const char *url, *title;
} SearchResult;

static Entry *book;
static int count, *results, resultCount;
static volatile int indexed, indexing, breakIndexing, indexPosition;

static void lowerCopy(char *target, const char *source)
{
    while ((*target++ = tolower((unsigned char)*source++)))
        ;
}

void DeleteBookSearchResults(void)
{
    free(results);
    results = NULL;
    resultCount = 0;
}

int EndServer(void)
{
    DeleteBookSearchResults();
    free(book);
    book = NULL;
    count = 0;
    indexed = 0;
    return 1;
}

int InitServer(void)
{
    FILE *file = fopen("book.txt", "r");
    char line[1400];
    Entry entry;
    if (!file)
        return 0;
    EndServer();
    while (fgets(line, sizeof line, file))
    {
        if (sscanf(line, "%u|%63[^|]|%255[^|]|%1023[^\r\n]", &entry.parent, entry.url, entry.title, entry.text) == 4)
        {
            book = realloc(book, (count + 1) * sizeof *book);
            book[count++] = entry;
        }
    }
    fclose(file);
    return 1;
}

int GetNextChapterParentID(int *position, unsigned *id)
{
    for (int i = *position + 1; i < count; i++)
    {
        int j = 0;
        while (j < i && book[j].parent != book[i].parent)
            j++;
        if (j == i)
        {
            *position = i;
            *id = book[i].parent;
            return 1;
        }
    }
    return 0;
}

int BookSearch(const char *phrase, int *needReindex)
{
    DeleteBookSearchResults();
    results = malloc((count + 1) * sizeof *results);
    char lowerPhrase[strlen(phrase) + 1];
    lowerCopy(lowerPhrase, phrase);
    *needReindex = !indexed;
    for (int i = 0; i < count; i++)
    {
        if (indexed ? strstr(book[i].index, lowerPhrase) != NULL : strstr(book[i].title, phrase) || strstr(book[i].text, phrase))
            results[resultCount++] = i;
    }
    return 1;
}

void RebuildIndex(void)
{
    indexed = 0;
    breakIndexing = 0;
    indexing = 1;
    for (indexPosition = 0; indexPosition < count && !breakIndexing; indexPosition++)
    {
        Entry *entry = &book[indexPosition];
        lowerCopy(entry->index, entry->title);
        strcat(entry->index, " ");
        lowerCopy(entry->index + strlen(entry->index), entry->text);
    }
    indexed = !breakIndexing;
    indexing = 0;
}

int GetIndexingProgress(int *type, int *position, int *maxPosition)
{
    *type = 0;
    *position = indexPosition;
    *maxPosition = count;
    return indexing;
}

void BreakIndexing(void)
{
    breakIndexing = 1;
}

int GetNextBookSearchResult(int *position, SearchResult *result)
{
    if (*position + 1 >= resultCount)
        return 0;
    ++*position;
    result->url = book[results[*position]].url;
    result->title = book[results[*position]].title;
    return 1;
}
