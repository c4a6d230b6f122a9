/*
 * Stores one MessageDialog reference in a static field that any code can read or replace.
 */
using UnityEngine;

public static class MessageDialogInstance
{
    public static MessageDialog messageDialog;
}
