/*
 * Stand-in for the native LibraryUtilities.dll, a Windows x86 C++ library that can't be had here:
 * its entry points as plain C functions, which Mono's dllmap (the .dll.config files beside this file)
 * joins to the managed DllImports of both the MassLynx and the Nist interface. It reads a plain-text
 * library file in the NIST MSP layout: records parted by a blank line, each of 'Key: value' lines,
 * then 'Num Peaks: N' and N lines of 'mass intensity'. Keys it does not know are skipped.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { NAME, FORMULA, CAS, TEXT, FLAGS, FILTER, SYNONYMS, COMMENTS, NUMBER_OF_FIELDS };
static const char *keys[NUMBER_OF_FIELDS] = { "Name", "Formula", "CAS#", "Text", "Flags", "Filter", "Synon", "Comments" };

typedef struct
{
    char *field[NUMBER_OF_FIELDS];
    double mass;
    int peaks;
    float *masses, *intensities;
} Record;

/* Records stand in one array; an array that is outgrown is kept, so record pointers stay valid until the library is closed. */
typedef struct
{
    char *name;
    Record *records;
    int length, capacity, numberRetired;
    Record **retired;
} Library;

Library *CreateInstance(void)
{
    return calloc(1, sizeof(Library));
}

int CloseLibrary(Library *library)
{
    for (int i = 0; i < library->length; i++)
    {
        for (int f = 0; f < NUMBER_OF_FIELDS; f++)
            free(library->records[i].field[f]);
        free(library->records[i].masses);
        free(library->records[i].intensities);
    }
    for (int i = 0; i < library->numberRetired; i++)
        free(library->retired[i]);
    free(library->retired);
    free(library->records);
    free(library->name);
    memset(library, 0, sizeof(Library));
    return 1;
}

void DestroyInstance(Library *library)
{
    if (library)
        CloseLibrary(library);
    free(library);
}

/* Adds n blank records and returns the first of them. */
static Record *AddRecords(Library *library, int n)
{
    if (library->length + n > library->capacity)
    {
        int capacity = library->capacity * 2 > library->length + n ? library->capacity * 2 : library->length + n;
        Record *records = calloc(capacity, sizeof(Record));
        if (library->length > 0)
            memcpy(records, library->records, library->length * sizeof(Record));
        library->retired = realloc(library->retired, (library->numberRetired + 1) * sizeof(Record *));
        library->retired[library->numberRetired++] = library->records;
        library->records = records;
        library->capacity = capacity;
    }
    library->length += n;
    return library->records + library->length - n;
}

/* Reads the file at path into records; false where it can't be read. The open flags are not used. */
int OpenLibrary(Library *library, const char *path, unsigned int openFlags)
{
    FILE *file = fopen(path, "r");
    if (!file)
        return 0;
    CloseLibrary(library);
    const char *folderEnd = strrchr(path, '/');
    library->name = strdup(folderEnd ? folderEnd + 1 : path);
    char *line = NULL;
    size_t size = 0;
    Record *record = NULL;
    int peaksToRead = 0;
    while (getline(&line, &size, file) != -1)
    {
        line[strcspn(line, "\r\n")] = 0;
        if (!*line)
        {
            record = NULL;
            peaksToRead = 0;
            continue;
        }
        if (!record)
            record = AddRecords(library, 1);
        if (peaksToRead > 0)
        {
            peaksToRead--;
            if (sscanf(line, "%f %f", &record->masses[record->peaks], &record->intensities[record->peaks]) == 2)
                record->peaks++;
            continue;
        }
        char *colon = strchr(line, ':');
        if (!colon)
            continue;
        *colon = 0;
        char *value = colon + 1 + strspn(colon + 1, " \t");
        if (!strcmp(line, "MW"))
            record->mass = atof(value);
        else if (!strcmp(line, "Num Peaks") && !record->masses && atoi(value) > 0)
        {
            peaksToRead = atoi(value);
            record->masses = calloc(peaksToRead, sizeof(float));
            record->intensities = calloc(peaksToRead, sizeof(float));
        }
        for (int f = 0; f < NUMBER_OF_FIELDS; f++)
            if (!strcmp(line, keys[f]))
            {
                /* A record's Synon lines are joined by "; "; another key's last line stands. */
                char *old = f == SYNONYMS ? record->field[f] : NULL, *joined;
                if (asprintf(&joined, "%s%s%s", old ? old : "", old ? "; " : "", value) < 0)
                    joined = NULL;
                free(record->field[f]);
                record->field[f] = joined;
                break;
            }
    }
    free(line);
    fclose(file);
    return 1;
}

int GetLength(Library *library)
{
    return library->length;
}

int CreateRecords(Library *library, int numberOfRecords)
{
    AddRecords(library, numberOfRecords);
    return library->length;
}

/* Points records at the record at startIndex and returns how many stand from there, at most maxNumber. */
int GetRecordsBlockByBlock(Library *library, Record **records, int startIndex, int maxNumber, int *sizeOfObject)
{
    *sizeOfObject = sizeof(Record);
    *records = NULL;
    if (startIndex < 0 || startIndex >= library->length || maxNumber <= 0)
        return 0;
    *records = library->records + startIndex;
    return maxNumber < library->length - startIndex ? maxNumber : library->length - startIndex;
}

int GetRecords(Library *library, Record **records, int maxNumber, int *sizeOfObject)
{
    return GetRecordsBlockByBlock(library, records, 0, maxNumber, sizeOfObject);
}

/* The string getters return a malloc'd copy, which the caller frees. */
static char *Copy(const char *text)
{
    return strdup(text ? text : "");
}

char *GetLibraryName(Library *library) { return Copy(library->name); }
char *GetName(Library *library, Record *record) { return Copy(record->field[NAME]); }
char *GetFormula(Library *library, Record *record) { return Copy(record->field[FORMULA]); }
char *GetCAS(Library *library, Record *record) { return Copy(record->field[CAS]); }
char *GetText(Library *library, Record *record) { return Copy(record->field[TEXT]); }
char *GetFlags(Library *library, Record *record) { return Copy(record->field[FLAGS]); }
char *GetFilter(Library *library, Record *record) { return Copy(record->field[FILTER]); }
char *GetSynonyms(Library *library, Record *record) { return Copy(record->field[SYNONYMS]); }
char *GetComments(Library *library, Record *record) { return Copy(record->field[COMMENTS]); }

double GetMass(Library *library, Record *record)
{
    return record->mass;
}

int GetSpectrumLength(Library *library, Record *record)
{
    return record->peaks;
}

/* Writes at most maxNumber pairs into the caller's two buffers and returns how many it wrote. */
int GetSpectrum(Library *library, Record *record, float **masses, float **intensities, int maxNumber)
{
    int n = record->peaks < maxNumber ? record->peaks : maxNumber;
    if (n <= 0)
        return 0;
    memcpy(*masses, record->masses, n * sizeof(float));
    memcpy(*intensities, record->intensities, n * sizeof(float));
    return n;
}
