/*
 * Declares an empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

class ScrollAndPinch : MonoBehaviour
{
}
