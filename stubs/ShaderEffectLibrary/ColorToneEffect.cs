// Stand-in for the WPF Pixel Shader Effects Library: ShaderEffectLibrary.ColorToneEffect.
// No compiled colour-tone shader is available to the build, so the effect runs a pass-through
// pixel shader (ps_2_0: texld r0, t0, s0; mov oC0, r0, written out below as its byte code): the
// element is drawn unchanged. Toned and Desaturation keep the values set, without effect on the
// picture.
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Effects;

namespace ShaderEffectLibrary
{
	public class ColorToneEffect : ShaderEffect
	{
		private static readonly DependencyProperty InputProperty =
			ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(ColorToneEffect), 0);

		public static readonly DependencyProperty TonedProperty = DependencyProperty.Register(
			"Toned", typeof(double), typeof(ColorToneEffect), new UIPropertyMetadata(1.0));

		public static readonly DependencyProperty DesaturationProperty = DependencyProperty.Register(
			"Desaturation", typeof(double), typeof(ColorToneEffect), new UIPropertyMetadata(0.5));

		private static readonly uint[] PassThroughShader =
		{
			0xFFFF0200,                                     // ps_2_0
			0x0200001F, 0x80000000, 0xB0030000,             // dcl t0.xy
			0x0200001F, 0x90000000, 0xA00F0800,             // dcl_2d s0
			0x03000042, 0x800F0000, 0xB0E40000, 0xA0E40800, // texld r0, t0, s0
			0x02000001, 0x800F0800, 0x80E40000,             // mov oC0, r0
			0x0000FFFF                                      // end
		};

		private static PixelShader _shader;

		public ColorToneEffect()
		{
			PixelShader = Shader;
			UpdateShaderValue(InputProperty);
		}

		public double Toned
		{
			get { return (double)GetValue(TonedProperty); }
			set { SetValue(TonedProperty, value); }
		}

		public double Desaturation
		{
			get { return (double)GetValue(DesaturationProperty); }
			set { SetValue(DesaturationProperty, value); }
		}

		private static PixelShader Shader
		{
			get
			{
				if (_shader == null)
				{
					byte[] bytes = new byte[PassThroughShader.Length * 4];
					Buffer.BlockCopy(PassThroughShader, 0, bytes, 0, bytes.Length);
					PixelShader shader = new PixelShader();
					shader.SetStreamSource(new MemoryStream(bytes));
					shader.Freeze();
					_shader = shader;
				}
				return _shader;
			}
		}
	}
}
