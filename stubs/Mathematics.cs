// Stand-in for the maker's maths library: the length and time quantities this service passes on.
namespace Solribex.Mathematics.Model.Dimensions.Length
{
    public readonly record struct Metre(double Valor);

    public static class ExtensoesLength
    {
        public static Metre Metros(this int valor) => new(valor);
    }
}

namespace Solribex.Mathematics.Model.Dimensions.Time
{
    public readonly record struct Millisecond(double Valor);

    public readonly record struct Second(double Valor);

    public readonly record struct Minute(double Valor);

    public static class ExtensoesTime
    {
        public static Millisecond Milissegundos(this int valor) => new(valor);

        public static Second Segundos(this int valor) => new(valor);

        public static Minute Minutos(this int valor) => new(valor);
    }
}
