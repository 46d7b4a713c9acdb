/*
 * Provides a menu and its type, and unloads it, optionally disposing the loader too.
 */
using System;

public interface ICommonMenuGetter
{
    CommonMenu GetMenu();
    Type GetMenuType();
    void UnloadMenu(bool disposeLoader);
}
