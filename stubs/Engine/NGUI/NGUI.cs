// Stand-in for the NGUI plug-in (global namespace): widgets keep what they are given; UIButton runs its onClick on an OnClick message.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
}

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName;
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UIAtlas : MonoBehaviour { }

public class UIPanel : MonoBehaviour { }

public class UIGrid : MonoBehaviour { }

/// <summary>NGUI sends OnClick to the tapped object: an enabled button then runs its onClick list with UIButton.current set.</summary>
public class UIButton : MonoBehaviour
{
    public static UIButton current;
    public List<EventDelegate> onClick = new List<EventDelegate>();
    public string normalSprite;

    void OnClick()
    {
        if (!enabled) return;
        UIButton previous = current;
        current = this;
        EventDelegate.Execute(onClick);
        current = previous;
    }
}

public class EventDelegate
{
    public delegate void Callback();
    readonly Callback _callback;

    public EventDelegate(Callback call) { _callback = call; }
    public void Execute() { if (_callback != null) _callback(); }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        var d = new EventDelegate(callback);
        list.Add(d);
        return d;
    }
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate d in list.ToArray()) d.Execute();
    }
}
