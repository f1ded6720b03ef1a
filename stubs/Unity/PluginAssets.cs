// Stand-ins for the Unity store assets that src/ uses: PerfectLookAt (head look-at blending: keeps its target and
// weight), QRCodeEncodeController (the QR encoder: hands on to QRCoder for the real encoding) and the WebGLInput
// plug-in's types.
using System;
using UnityEngine;

public class PerfectLookAt : MonoBehaviour
{
    public GameObject m_TargetObject;
    public float m_LookAtBlendSpeed = 1f;
    public float m_Weight { get; private set; }

    public void EnablePerfectLookat(float time, bool cancelCurrentTransition = true) => m_Weight = 1f;
    public void DisablePerfectLookat(float time, bool cancelCurrentTransition = true) => m_Weight = 0f;
}

public class QRCodeEncodeController : MonoBehaviour
{
    public delegate void QREncodeFinished(Texture2D tex);
    public event QREncodeFinished onQREncodeFinished;
    public Texture2D lastTexture { get; private set; }

    /// Encodes the text as a QR code texture (one pixel a module); 0 on success, -1 when empty.
    public int Encode(string valueStr)
    {
        if (string.IsNullOrEmpty(valueStr)) return -1;
        using var gen = new QRCoder.QRCodeGenerator();
        var data = gen.CreateQrCode(valueStr, QRCoder.QRCodeGenerator.ECCLevel.M);
        int n = data.ModuleMatrix.Count;
        var tex = new Texture2D(n, n);
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
                tex.SetPixel(x, n - 1 - y, data.ModuleMatrix[y][x] ? Color.black : Color.white);
        tex.Apply();
        lastTexture = tex;
        onQREncodeFinished?.Invoke(tex);
        return 0;
    }
}

namespace WebGLSupport
{
    public class WebGLInput : MonoBehaviour { }
    public class KeyboardEvent { }
}
