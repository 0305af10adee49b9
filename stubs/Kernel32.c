/* 替身: Windows Kernel32 的 GetPrivateProfileString, 读 ini 文件中 [section] 下的 key=value. */
#include <stdio.h>
#include <string.h>
#include <strings.h>

int GetPrivateProfileString(const char *section, const char *key, const char *defVal, char *retVal, int size, const char *filePath)
{
    char path[1024], line[1024], current[256] = "";
    const char *value = defVal;
    int i;
    for (i = 0; filePath[i] && i < 1023; i++)
    {
        path[i] = filePath[i] == '\\' ? '/' : filePath[i];
    }
    path[i] = 0;
    FILE *file = fopen(path, "r");
    while (file && fgets(line, sizeof line, file))
    {
        char *s = line, *eq;
        s[strcspn(s, "\r\n")] = 0;
        if (*s == '[')
        {
            s[strcspn(s, "]")] = 0;
            snprintf(current, sizeof current, "%s", s + 1);
        }
        else if (!strcasecmp(current, section) && (eq = strchr(s, '=')) && (*eq = 0, !strcasecmp(s, key)))
        {
            value = eq + 1;
            break;
        }
    }
    snprintf(retVal, size, "%s", value);
    if (file)
    {
        fclose(file);
    }
    return strlen(retVal);
}
