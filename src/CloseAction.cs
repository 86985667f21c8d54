/*
 * Declares a parameterless delegate type for callbacks that signal a close.
 */
using UnityEngine;

public delegate void CloseAction();
