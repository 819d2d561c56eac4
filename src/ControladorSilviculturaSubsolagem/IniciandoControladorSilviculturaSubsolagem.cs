/*
 * Starts the subsoiling silviculture controller for a device and returns the resulting warnings.
 * Handle reads the controlling-device entity, and creates it (after making sure the applying
 * device exists) when the read fails. It then checks that the entity's position sensor resolves,
 * and, if the request allows, picks a sensor and saves the entity. Last, it starts the controller
 * through the shared controller service, using a type-specific controller from the factory.
 * ChecarConfiguracao and Configurar both work on the entity instance that Handle passes in, so any
 * sensor change must happen before Alterar persists it.
 */
using System.Threading;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados;
using Solribex.Maquina.Controladores.Modelo.AgregadoDispositivosAplicando;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaSubsolagem;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Modelo;

namespace Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ControladorSilviculturaSubsolagem
{
    /// <summary>
    /// Command handler for IniciarControlador typed on AvisosSubsolagem; every early exit returns a
    /// warning value instead of throwing.
    /// </summary>
    internal sealed class IniciandoControladorSilviculturaSubsolagem
        : CommandHandler<IniciarControlador<AvisosSubsolagem>, AvisosSubsolagem>
    {
        /// <summary>
        /// Subsolagem type identity used both to read and to create the controlling-device entity.
        /// </summary>
        private const IdentidadeTipoControladorSilvicultura IdentidadeTipoControlador = IdentidadeTipoControladorSilvicultura.Subsolagem;
        private readonly ServicoControlador<Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.MetasSensorSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes.MetasAlarmeSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.IndicadoresSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.SensoresSilvicultura, ComandoSilvicultura> servicoControlador;
        private readonly Bus bus;
        /// <summary>
        /// Factory whose Criar, given the entity's controller type identity, yields the specific
        /// controller handed to servicoControlador.Inicializar.
        /// </summary>
        private readonly ServicoControladorEspecificoFabrica<Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.MetasSensorSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes.MetasAlarmeSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.IndicadoresSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.SensoresSilvicultura, ComandoSilvicultura> fabricaControladorEspecifico;

        public IniciandoControladorSilviculturaSubsolagem(Bus bus, ServicoControladorEspecificoFabrica<Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.MetasSensorSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes.MetasAlarmeSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.IndicadoresSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.SensoresSilvicultura, ComandoSilvicultura> fabricaControladorEspecifico, ServicoControlador<Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.MetasSensorSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes.MetasAlarmeSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.IndicadoresSilvicultura, Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.SensoresSilvicultura, ComandoSilvicultura> servicoControlador)
        {
            this.servicoControlador = servicoControlador;
            this.bus = bus;
            this.fabricaControladorEspecifico = fabricaControladorEspecifico;
        }

        public async Task<AvisosSubsolagem> Handle(IniciarControlador<AvisosSubsolagem> request,
            EventPublisher eventPublisher, CancellationToken cancellationToken)
        {
            // First attempt is a plain read; creation is only tried when this read fails.
            var resultEntity = await RepositorioDispositivoControlandoSilvicultura.Obter(bus, request.Solicitante, request.IdentidadeDispositivo,
                IdentidadeTipoControlador, cancellationToken).NoSync();
            if (!resultEntity.TryGetValue(out var entity, out var avisoEntity))
            {
                // The applying device is obtained or initialized before the controlling device is
                // created; if that fails, its warning is returned and nothing else runs.
                var resultDispositivoAplicando = await RepositorioDispositivoAplicandoSilvicultura.ObterOuInicializar(bus, request.Solicitante, request.IdentidadeDispositivo, cancellationToken).NoSync();
                if (!resultDispositivoAplicando.TryGetValue(out _, out var avisoAplicacaoSolo))
                    return avisoAplicacaoSolo;

                // Creates the controlling entity with a single one-metre value; if this also
                // fails, its warning ends the request.
                resultEntity = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(bus, request.Solicitante, request.IdentidadeDispositivo, IdentidadeTipoControlador, new[] { new Mathematics.Model.Dimensions.Length.Metre(1) }, cancellationToken).NoSync();
                if (!resultEntity.TryGetValue(out entity, out avisoEntity))
                    return avisoEntity;
            }

            // False when the entity has no sensor identity or when neither sensor lookup finds it.
            var configurado = await ChecarConfiguracao(request.Solicitante, entity, cancellationToken).NoSync();
            // When not configured and Reconfigurar is false, no sensor is chosen and the
            // controller still starts, with configurado passed as false.
            if (!configurado && request.Reconfigurar)
            {
                // Configurar returns false only when neither precise nor standard sensors were
                // found, which maps to ConfiguracaoVazia.
                configurado = await Configurar(request.Solicitante, entity, cancellationToken).NoSync();
                if (!configurado)
                    return AvisosSubsolagem.ConfiguracaoVazia;

                // Persistence happens only on this branch, because only Configurar changes the
                // entity here.
                await RepositorioDispositivoControlandoSilvicultura.Alterar(bus, request.Solicitante, entity, cancellationToken).NoSync();
            }

            // Starts the controller with increments every 100 ms, a one-second maximum for
            // repeating an increment, a ten-minute maximum between work-cycle recordings, a
            // one-metre test advance, zero time precision, and braking enabled but not via
            // software.
            var domainEvent = await servicoControlador.Inicializar(request.Solicitante, entity, request.SessaoDoDispositivo,
                fabricaControladorEspecifico.Criar(entity.Identidade.IdentidadeTipoControlador),
                periodicidadeIncremento: new Mathematics.Model.Dimensions.Time.Millisecond(100),
                configurado: configurado,
                habilitarIncremento: true,
                habilitarEscrita: true,
                periodicidadeMaximaParaGravacaoEmCicloDeTrabalho: new Mathematics.Model.Dimensions.Time.Minute(10),
                periodicidadeMaximaParaRepeticaoDeIncremento: new Mathematics.Model.Dimensions.Time.Second(1),
                considerarDistanciaPrecisaoIncremento: false,
                testeAvancarDistanciaIncremento: new Mathematics.Model.Dimensions.Length.Metre(1),
                precisaoTempo: new Mathematics.Model.Dimensions.Time.Millisecond(0), habilitarFrenagem: true, habilitarFrenagemViaSoftware: false,
                1f, cancellationToken).NoSync();
            
            // The domain event from Inicializar is turned into the AvisosSubsolagem returned to
            // the caller.
            return AdaptadorControlador.CriarAvisosControlador(domainEvent);
        }

        private async Task<bool> ChecarConfiguracao(IdentidadeDispositivo solicitante, DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlando, CancellationToken cancellationToken)
        {
            // A null sensor identity counts as not configured without any bus call.
            if(dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente == null)
                return false;
            
            // The identity is tried as a standard position sensor first; only when that lookup
            // fails is it tried as a precise one, so either kind makes the entity count as
            // configured.
            var result = await bus.Send(new ObterSensorPosicao(solicitante, dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente, false, false), cancellationToken).NoSync();
            if (!result.TryGetValue(out _, out _)) 
            {
                var resultPreciso = await bus.Send(new ObterSensorPosicaoPreciso(solicitante, dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente, false, false), cancellationToken).NoSync();
                if (!resultPreciso.TryGetValue(out _, out _))
                    return false;
            }
            return true;
        }

        private async Task<bool> Configurar(IdentidadeDispositivo solicitante, DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlando, CancellationToken cancellationToken)
        {
            // Resolves the microcontroller linked to the device's electronics, which limits the
            // precise-sensor search.
            var microcontrolador = await ServicoSessaoDeTrabalho.ObterMicrocontrolador(bus, solicitante, dispositivoControlando.IdentidadeEletronica, cancellationToken).NoSync();
            
            // Precise sensors on that microcontroller are preferred; a failed result and an empty
            // array both fall through to standard sensors.
            var resultSensorPosicaoPreciso = await bus.Send(new ObterTodosSensoresPosicaoPreciso(solicitante, microcontrolador), cancellationToken).NoSync();
            if (!resultSensorPosicaoPreciso.TryGetValue(out var sensorPosicaoPreciso, out _) || sensorPosicaoPreciso.Length == 0)
            {
                // The standard-sensor query passes null rather than the microcontroller.
                var resultSensorPosicao = await bus.Send(new ObterTodosSensoresPosicao(solicitante, null), cancellationToken).NoSync();
                if (!resultSensorPosicao.TryGetValue(out var sensorPosicao, out _) || sensorPosicao.Length == 0)
                    return false;

                // The first entry is taken; with two sensors returned, index 0 wins and the second
                // is ignored.
                dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = sensorPosicao[0].Identidade;
            }
            else
                dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = sensorPosicaoPreciso[0].Identidade;
            
            // True means the entity's sensor identity was overwritten in place, which the caller
            // then saves with Alterar.
            return true;
        }
    }
}
