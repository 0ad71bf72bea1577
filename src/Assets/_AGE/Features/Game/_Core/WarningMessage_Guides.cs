/*
 * A static class that holds one shared MessagePanel field, which stays null until some code
 * assigns it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

    public static class UIManager
    {
        public static MessagePanel BaseMenu;
    }
