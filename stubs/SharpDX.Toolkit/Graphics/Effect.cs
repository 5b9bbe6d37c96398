// Stand-in for SharpDX.Toolkit.Graphics.Effect, not the real library; only the members that
// EasyConfConnect calls. It holds the parameter values set; the toolkit's effect runtime is not
// part of this stand-in, so the compiled effect bytes are not read (PrimitiveQuad.Draw throws).
using System;
using System.Collections.Generic;

namespace SharpDX.Toolkit.Graphics
{
    public class Effect : IDisposable
    {
        public Effect(GraphicsDevice device, byte[] bytecode)
        {
        }

        public EffectParameterCollection Parameters { get; } = new EffectParameterCollection();

        public void Dispose()
        {
        }
    }

    public class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        public EffectParameter this[string name]
        {
            get
            {
                if (!parameters.TryGetValue(name, out EffectParameter parameter))
                    parameters[name] = parameter = new EffectParameter();
                return parameter;
            }
        }
    }

    public class EffectParameter
    {
        internal object Value { get; private set; }

        public void SetValue(int value) => Value = value;

        public void SetResource(Texture2D resource) => Value = resource;
    }
}
