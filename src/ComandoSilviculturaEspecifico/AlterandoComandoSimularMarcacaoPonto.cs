/*
 * Handles the simulate-point-marking command by passing the controlling device's identity and the
 * requested position to the silviculture factory service, awaiting the outcome, and reducing it to
 * a single controller warning for the caller.
 */
using Solribex.Maquina.Controladores.Modelo.Silvicultura;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ComandoSilviculturaEspecifico;
using Solribex;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;

namespace Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ComandoSilviculturaEspecifico;

internal sealed class AlterandoComandoSimularMarcacaoPonto
    : CommandHandler<ComandoSimularMarcacaoPonto, AvisosControlador>
{
    private readonly ServicoControladorEspecificoSilviculturaFabrica silviculturaFabrica;

    public AlterandoComandoSimularMarcacaoPonto(
        ServicoControladorEspecificoSilviculturaFabrica silviculturaFabrica)
    {
        this.silviculturaFabrica = silviculturaFabrica;
    }

    public async Task<AvisosControlador> Handle(
        ComandoSimularMarcacaoPonto request,
        EventPublisher eventPublisher,
        CancellationToken cancellationToken)
    {
        // Only a result equal to AlteracaoRealizada.Corretamente maps to AvisosControlador.Nenhum,
        // and every other result maps to OperacaoRealizadaComFalha, so callers see no detail
        // beyond success or failure.
        return object.Equals(
            await silviculturaFabrica.ComandoColheitaFlorestalSimularMarcacaoPontoAlterado(
                request.IdentidadeDispositivoControlando,
                request.Posicao,
                cancellationToken
            ).NoSync(),
            AlteracaoRealizada.Corretamente)
            ? AvisosControlador.Nenhum
            : AvisosControlador.OperacaoRealizadaComFalha;
    }
}
