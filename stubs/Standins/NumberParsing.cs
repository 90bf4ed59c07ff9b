// Stand-in for .NET 7's float.TryParse and double.TryParse(string, IFormatProvider, out), which
// Mono's mscorlib lacks; they take the same number styles as .NET 7 does.
using System.Globalization;

namespace System;

public static class NumberParsing
{
    const NumberStyles FloatStyles = NumberStyles.Float | NumberStyles.AllowThousands;

    extension(float)
    {
        public static bool TryParse(string s, IFormatProvider provider, out float result) =>
            float.TryParse(s, FloatStyles, provider, out result);
    }

    extension(double)
    {
        public static bool TryParse(string s, IFormatProvider provider, out double result) =>
            double.TryParse(s, FloatStyles, provider, out result);
    }
}
