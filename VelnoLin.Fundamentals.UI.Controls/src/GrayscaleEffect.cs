/*
 * Blends each pixel between its grey value and its own colour: DesaturationFactor 1 keeps the
 * colour, 0 gives pure grey, 0.4 a mostly grey image. A ShaderEffect runs a compiled ps_2_0 pixel
 * shader. This one is four instructions long, so its bytecode is written out below token by token
 * (the assembly is in the comments) and no shader compiler is needed to build the library. The
 * input is premultiplied, and the blend is linear, so alpha is kept and the result stays
 * premultiplied.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Effects;

namespace VelnoLin.Fundamentals.UI.Controls
{
    public class GrayscaleEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(GrayscaleEffect), 0);

        /// <summary>
        /// Passed to the shader as c0.x.
        /// </summary>
        public static readonly DependencyProperty DesaturationFactorProperty = DependencyProperty.Register("DesaturationFactor", typeof(double), typeof(GrayscaleEffect),
            new UIPropertyMetadata(0.0, PixelShaderConstantCallback(0)));

        private static readonly uint[] ShaderTokens =
        {
            0xFFFF0200,                                                             // ps_2_0
            0x05000051, 0xA00F0001, 0x3E991687, 0x3F1645A2, 0x3DE978D5, 0x00000000, // def c1, 0.299, 0.587, 0.114, 0
            0x0200001F, 0x80000000, 0xB0030000,                                     // dcl t0.xy
            0x0200001F, 0x90000000, 0xA00F0800,                                     // dcl_2d s0
            0x03000042, 0x800F0000, 0xB0E40000, 0xA0E40800,                         // texld r0, t0, s0
            0x03000008, 0x800F0001, 0x80E40000, 0xA0E40001,                         // dp3 r1, r0, c1        (grey)
            0x03000002, 0x800F0002, 0x80E40000, 0x81E40001,                         // add r2, r0, -r1
            0x04000004, 0x80070000, 0x80E40002, 0xA0000000, 0x80E40001,             // mad r0.xyz, r2, c0.x, r1
            0x02000001, 0x800F0800, 0x80E40000,                                     // mov oC0, r0
            0x0000FFFF                                                              // end
        };

        public GrayscaleEffect()
        {
            var bytes = new byte[ShaderTokens.Length * sizeof(uint)];
            Buffer.BlockCopy(ShaderTokens, 0, bytes, 0, bytes.Length);
            var pixelShader = new PixelShader();
            pixelShader.SetStreamSource(new MemoryStream(bytes));
            PixelShader = pixelShader;

            UpdateShaderValue(InputProperty);
            UpdateShaderValue(DesaturationFactorProperty);
        }

        public double DesaturationFactor
        {
            get => (double)GetValue(DesaturationFactorProperty);
            set => SetValue(DesaturationFactorProperty, value);
        }
    }
}
