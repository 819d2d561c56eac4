using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;

namespace Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaIrrigacaoBlocoValvulas
{
    /// <summary>
    /// The command of the irrigation valve block controller: whether it is on.
    /// </summary>
    public sealed record ComandoIrrigacaoBlocoDeValvulas(bool Ligado);

    /// <summary>
    /// What starting the irrigation valve block controller answers: the name of the warning it carries, from
    /// the controller, the applying device record or the controlling device record.
    /// </summary>
    public readonly record struct AvisosIrrigacaoBlocoDeValvulas(string Aviso)
    {
        public static readonly AvisosIrrigacaoBlocoDeValvulas ConfiguracaoIncorreta = new(nameof(ConfiguracaoIncorreta));

        public static implicit operator AvisosIrrigacaoBlocoDeValvulas(AvisosControlador aviso) => new(aviso.ToString());

        public static implicit operator AvisosIrrigacaoBlocoDeValvulas(AvisosDispositivoAplicando aviso) => new(aviso.ToString());

        public static implicit operator AvisosIrrigacaoBlocoDeValvulas(AvisosDispositivoControlando aviso) => new(aviso.ToString());
    }
}

namespace Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaMarcadorDeCovas
{
    /// <summary>
    /// The command of the pit marker controller: whether it is on.
    /// </summary>
    public sealed record ComandoMarcadorDeCovas(bool Ligado);

    /// <summary>
    /// What starting the pit marker controller answers: the name of the warning it carries, from
    /// the controller, the applying device record or the controlling device record.
    /// </summary>
    public readonly record struct AvisosMarcadorDeCovas(string Aviso)
    {
        public static readonly AvisosMarcadorDeCovas ConfiguracaoIncorreta = new(nameof(ConfiguracaoIncorreta));

        public static implicit operator AvisosMarcadorDeCovas(AvisosControlador aviso) => new(aviso.ToString());

        public static implicit operator AvisosMarcadorDeCovas(AvisosDispositivoAplicando aviso) => new(aviso.ToString());

        public static implicit operator AvisosMarcadorDeCovas(AvisosDispositivoControlando aviso) => new(aviso.ToString());
    }
}

namespace Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaSensorDeMuda
{
    /// <summary>
    /// The command of the seedling sensor controller: whether it is on.
    /// </summary>
    public sealed record ComandoSensorDeMuda(bool Ligado);

    /// <summary>
    /// What starting the seedling sensor controller answers: the name of the warning it carries, from
    /// the controller, the applying device record or the controlling device record.
    /// </summary>
    public readonly record struct AvisosSensorDeMuda(string Aviso)
    {
        public static readonly AvisosSensorDeMuda FalhaNaStreamDeMensagem = new(nameof(FalhaNaStreamDeMensagem));

        public static implicit operator AvisosSensorDeMuda(AvisosControlador aviso) => new(aviso.ToString());

        public static implicit operator AvisosSensorDeMuda(AvisosDispositivoAplicando aviso) => new(aviso.ToString());

        public static implicit operator AvisosSensorDeMuda(AvisosDispositivoControlando aviso) => new(aviso.ToString());
    }
}

namespace Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaSubsolagem
{
    /// <summary>
    /// The command of the subsoiling controller: whether it is on.
    /// </summary>
    public sealed record ComandoSubsolagem(bool Ligado);

    /// <summary>
    /// What starting the subsoiling controller answers: the name of the warning it carries, from
    /// the controller, the applying device record or the controlling device record.
    /// </summary>
    public readonly record struct AvisosSubsolagem(string Aviso)
    {
        public static readonly AvisosSubsolagem ConfiguracaoVazia = new(nameof(ConfiguracaoVazia));

        public static implicit operator AvisosSubsolagem(AvisosControlador aviso) => new(aviso.ToString());

        public static implicit operator AvisosSubsolagem(AvisosDispositivoAplicando aviso) => new(aviso.ToString());

        public static implicit operator AvisosSubsolagem(AvisosDispositivoControlando aviso) => new(aviso.ToString());
    }
}

namespace Solribex.Maquina.Controladores.Mensagens.Silvicultura.ComandoSilviculturaEspecifico
{
    /// <summary>
    /// A point in the field.
    /// </summary>
    public sealed record Posicao(double X, double Y);

    /// <summary>
    /// Marks a point on a started controller as if its marker had marked it.
    /// </summary>
    public sealed record ComandoSimularMarcacaoPonto(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, Posicao Posicao) : Command<AvisosControlador>;
}
