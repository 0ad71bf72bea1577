/*
 * Static entry point for short notices. Both public AddMessage overloads build a Message and hand
 * it to the game log GUI. On Awake the component registers itself as the static instance, and on
 * Initialise it turns off manual show and hide for good. A Message carries a text key, an icon
 * source and a logged flag.
 */
using Cat.Localization;
using UnityEngine;

public class ShortMessageGUI : HidingMenuHandler
{
    public class Message
    {
        public string key;
        public string spriteKey;
        public IGameplayElement targetGe;
        public GameElementDefinition[] targetDefs;
        public bool logged;

        public Sprite Icon
        {
            get
            {
                // Icon priority: a general icon by spriteKey, then the first definition's icon,
                // then the target element's definition icon, otherwise null.
                if(!spriteKey.IsNullOrEmpty())
                    return SpritesHandler.Instance.GetGeneralIcon(spriteKey);
                
                if(targetDefs.HasElements())
                    return targetDefs[0].SpecificIcon;
                
                if(targetGe != null)
                    return targetGe.Definition.SpecificIcon;
                
                return null;
            }
        }

        /// <summary>
        /// Returns the stored key as is; no lookup happens here.
        /// </summary>
        public string text => key;
    }

    private static ShortMessageGUI _instance;
    public static ShortMessageGUI I => _instance;

    private Coroutine coroutine;

    public override void Awake()
    {
        _instance = this;
        base.Awake();
    }

    public override void Initialise()
    {
        base.Initialise();
        DisableManualControlForever();
    }
    
    public static void AddMessage(string key, GameElementDefinition spriteDef, IGameplayElement targetGe = null, bool logged = true)
    {
        var message = new Message();
        message.key = key;
        // The one definition is wrapped in an array, so Icon can use its icon when no spriteKey is
        // set.
        message.targetDefs = new GameElementDefinition[] { spriteDef };
        message.targetGe = targetGe;
        message.logged = logged;
        
        AddMessage(message);
    }

    public static void AddMessage(string key, string spriteKey, IGameplayElement targetGe = null, bool logged = true)
    {
        var message = new Message
        {
            key = key, 
            spriteKey = spriteKey, 
            targetGe = targetGe, 
            logged = logged
        };
        AddMessage(message);
    }
    
    private static void AddMessage(Message message)
    {
        Game.I.gameLogGUI.AddMessage(message);
    }
}
