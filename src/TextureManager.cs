/// <summary>
/// Returns Texture2D objects by file name without extension. It looks first among textures it built
/// itself, then among textures registered from outside, and otherwise builds a new one. New
/// textures come from image bytes in the story set by Build, or, for names such as "face+A+B" or
/// "face-A-B", from two parts fetched recursively as prefix plus second and prefix plus third,
/// stacked vertically or side by side. Until Build is called, Search finds nothing. Clear destroys
/// only the built textures and keeps the registered ones.
/// </summary>
internal class TextureManager {
    private Cyvanor.VStory4 _Story4;
    private System.Collections.Generic.List<UnityEngine.Texture2D>
        _DynamicTextures = new System.Collections.Generic.List<UnityEngine.Texture2D>();
    private System.Collections.Generic.List<UnityEngine.Texture2D>
        _StaticTextures = new System.Collections.Generic.List<UnityEngine.Texture2D>();

    public TextureManager() {
    }

    private static TextureManager _Instance = null;
    public static TextureManager Singleton() {
        if (_Instance == null) {
            _Instance = new TextureManager();
        }
        return _Instance;
    }

    public void Build(Cyvanor.VStory4 story) {
        _Story4 = story;
    }

    public void Clear() {
        foreach (UnityEngine.Texture2D dynamicTexture in _DynamicTextures) {
            UnityEngine.Object.DestroyImmediate(dynamicTexture);
        }
        _DynamicTextures.Clear();
        UnityEngine.Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    public UnityEngine.Texture2D Get(string name) {
        // Extensions are dropped, so "bg.png" and "bg.jpg" resolve to the same cached entry.
        name = System.IO.Path.GetFileNameWithoutExtension(name);
        foreach (UnityEngine.Texture2D dynamicTexture in _DynamicTextures) {
            if (dynamicTexture.name == name) {
                return dynamicTexture;
            }
        }
        foreach (UnityEngine.Texture2D staticTexture in _StaticTextures) {
            if (staticTexture.name == name) {
                return staticTexture;
            }
        }
        UnityEngine.Texture2D texture = null;
        // IndexOf > 0 means the separator cannot be the first character. "face+A+B" splits into
        // "face", "A" and "B" and puts Get("faceA") above Get("faceB"). With fewer than three
        // parts, texture stays null and the full name is searched. '+' is tested first, so a name
        // containing both separators is combined vertically.
        if (name.IndexOf("+") > 0) {
            string[] names = name.Split('+');
            string prefix = names[0];
            if (names.Length > 2) {
                texture = MakeByVertical(Get(prefix + names[1]), Get(prefix + names[2]));
            }
        } else if (name.IndexOf("-") > 0) {
            string[] names = name.Split('-');
            string prefix = names[0];
            if (names.Length > 2) {
                texture = MakeByHorizontal(Get(prefix + names[1]), Get(prefix + names[2]));
            }
        }
        // This is also reached when a combined texture could not be built.
        if (texture == null) {
            texture = Make(Search(name));
        }
        // Register ignores null, so a failed lookup is not cached and is tried again on the next
        // call.
        Register(texture, name);
        return texture;
    }

    private byte[] Search(string name) {
        name = System.IO.Path.GetFileNameWithoutExtension(name);
        if (_Story4 != null) {
            // The first resource whose extension-less name matches wins, in the dictionary's
            // enumeration order.
            foreach (Cyvanor.Resource resource in _Story4.Resources.Values) {
                if (name == System.IO.Path.GetFileNameWithoutExtension(resource.Name)) {
                    return resource.Data;
                }
            }
        }
        return null;
    }

    public void StaticRegister(UnityEngine.Texture2D texture, string name) {
        // Renames the passed texture in place; if one with that name is already registered, the
        // new one is not added.
        texture.name = System.IO.Path.GetFileNameWithoutExtension(name);
        foreach (UnityEngine.Texture2D staticTexture in _StaticTextures) {
            if (staticTexture.name == texture.name) {
                return;
            }
        }
        _StaticTextures.Add(texture);
    }

    private void Register(UnityEngine.Texture2D texture, string name) {
        if (texture == null) {
            return;
        }
        texture.name = System.IO.Path.GetFileNameWithoutExtension(name);
        _DynamicTextures.Add(texture);
    }

    private UnityEngine.Texture2D Make(byte[] data) {
        if (data == null) {
            return null;
        }
        // The 4×4 size is replaced by the decoded image size in LoadImage.
        UnityEngine.Texture2D texture = new UnityEngine.Texture2D(4, 4);
        texture.LoadImage(data);
        texture.wrapMode = UnityEngine.TextureWrapMode.Clamp;
        return texture;
    }

    private UnityEngine.Texture2D MakeByVertical(
        UnityEngine.Texture2D up,
        UnityEngine.Texture2D down
    ) {
        // The first non-null input sets the size: two 64×32 halves give a 64×64 result. A missing
        // half leaves its rows unwritten.
        UnityEngine.Texture2D sizeSource = (up != null)? up: down;
        if (sizeSource == null) {
            return null;
        }
        UnityEngine.Texture2D result = null;
        try {
            result = new UnityEngine.Texture2D(
                sizeSource.width,
                sizeSource.height * 2
            );
            if (up != null) {
                // SetPixels counts rows from the bottom, so up fills the rows from height upward and
                // down fills rows 0 to height-1.
                result.SetPixels(0, sizeSource.height, sizeSource.width, sizeSource.height, up.GetPixels());
            }
            if (down != null) {
                result.SetPixels(
                    0,
                    0,
                    sizeSource.width,
                    sizeSource.height,
                    down.GetPixels()
                );
            }
            // Apply uploads the pixels set above to the GPU; without it the combined image would
            // not appear when rendered.
            result.Apply();
            Melvemex.Log.Singleton().Info = "TextureManager.MakeByVertical(): " +
                ((up != null)? up.name: "NULL") + "+" +
                ((down != null)? down.name: "NULL");
        } catch(System.Exception e) {
            Melvemex.Log.Singleton().Error = "TextureManager.MakeByVertical(): " +
                e.Message;
            // Any failure returns null, and Get then falls back to searching the full combined
            // name.
            result = null;
        }
        return result;
    }

    private UnityEngine.Texture2D MakeByHorizontal(
        UnityEngine.Texture2D left,
        UnityEngine.Texture2D right
    ) {
        // The width is doubled instead. With 32-pixel halves, left fills x 0 to 31 and right fills
        // x 32 to 63.
        UnityEngine.Texture2D sizeSource = (left != null)? left: right;
        if (sizeSource == null) {
            return null;
        }
        UnityEngine.Texture2D result = null;
        try {
            result = new UnityEngine.Texture2D(
                sizeSource.width * 2,
                sizeSource.height
            );
            if (left != null) {
                result.SetPixels(0, 0, sizeSource.width, sizeSource.height, left.GetPixels());
            }
            if (right != null) {
                result.SetPixels(
                    sizeSource.width,
                    0,
                    sizeSource.width,
                    sizeSource.height,
                    right.GetPixels()
                );
            }
            result.Apply();
            Melvemex.Log.Singleton().Info = "TextureManager.MakeByHorizontal(): " +
                ((left != null)? left.name: "NULL") + "-" +
                ((right != null)? right.name: "NULL");
        } catch(System.Exception e) {
            Melvemex.Log.Singleton().Error =
                "TextureManager.MakeByHorizontal(): " + e.Message;
            result = null;
        }
        return result;
    }
}
