/*
 * Starts a hole-marking silviculture controller for the device named in the command. It loads the
 * controlling-device record and, if that fails, first obtains or initializes the applying-device
 * record and then creates the controlling one. It then checks that the device's position sensor
 * and each section's position marker can be fetched over the bus. If that check fails and the
 * request asks for reconfiguration, it assigns the sensor and markers found for the device's
 * microcontroller and saves the record. The controller service then starts the controller, and the
 * event it returns becomes the warning value sent back to the caller.
 */
using System.Threading;
using System.Threading.Tasks;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaMarcadorDeCovas;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Controladores.Modelo.AgregadoDispositivosAplicando;
using Solribex.Maquina.Dispositivo.Mensagens.ModuloOficina.DispositivosLocais;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Maquina.Mensagens.ModuloOficina.AgentesDispositivos.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Time;

namespace Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ControladorSilviculturaMarcadorDeCovas
{
    /// <summary>
    /// Handles IniciarControlador commands whose result is AvisosMarcadorDeCovas, keeping only its
    /// injected collaborators and no state between requests.
    /// </summary>
    internal sealed class IniciandoControladorSilviculturaMarcadorDeCovas
         : CommandHandler<IniciarControlador<AvisosMarcadorDeCovas>, AvisosMarcadorDeCovas>
    {
        /// <summary>
        /// Does the actual controller start at the end of Handle, using the device, the session and
        /// the specific controller built by the factory.
        /// </summary>
        private readonly ServicoControlador<MetasSensorSilvicultura,
                                             MetasAlarmeSilvicultura,
                                             MetasIndicadorSilvicultura,
                                             ParametroTipoAplicacaoSilvicultura,
                                             IndicadoresSilvicultura,
                                             SensoresSilvicultura,
                                             ComandoSilvicultura> servicoControlador;

        /// <summary>
        /// Every repository call and query in this handler goes through this bus.
        /// </summary>
        private readonly Bus bus;

        /// <summary>
        /// Used only to look up or create the controlling-device record in Handle.
        /// </summary>
        private const IdentidadeTipoControladorSilvicultura
            IdentidadeTipoControlador = IdentidadeTipoControladorSilvicultura.MarcadorDeCovas;

        /// <summary>
        /// Builds the specific controller object that Handle passes to the service.
        /// </summary>
        private readonly ServicoControladorEspecificoFabrica<MetasSensorSilvicultura,
                                                             MetasAlarmeSilvicultura,
                                                             MetasIndicadorSilvicultura,
                                                             ParametroTipoAplicacaoSilvicultura,
                                                             IndicadoresSilvicultura,
                                                             SensoresSilvicultura,
                                                             ComandoSilvicultura> fabricaControladorEspecifico;

        public IniciandoControladorSilviculturaMarcadorDeCovas(Bus bus,
                                                  ServicoControladorEspecificoFabrica<MetasSensorSilvicultura,
                                                                                      MetasAlarmeSilvicultura,
                                                                                      MetasIndicadorSilvicultura,
                                                                                      ParametroTipoAplicacaoSilvicultura,
                                                                                      IndicadoresSilvicultura,
                                                                                      SensoresSilvicultura,
                                                                                      ComandoSilvicultura>
                                                      fabricaControladorEspecifico,
                                                  ServicoControlador<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura,
                                                                     ParametroTipoAplicacaoSilvicultura,
                                                                     IndicadoresSilvicultura, SensoresSilvicultura, ComandoSilvicultura> servicoControlador)
        {
            this.servicoControlador = servicoControlador;
            this.bus = bus;
            this.fabricaControladorEspecifico = fabricaControladorEspecifico;
        }

        /// <summary>
        /// Returns early with the repository errors when a record can't be obtained, or with
        /// ConfiguracaoIncorreta when reconfiguration fails; otherwise it returns the warnings
        /// derived from the service's start event.
        /// </summary>
        public async Task<AvisosMarcadorDeCovas> Handle(IniciarControlador<AvisosMarcadorDeCovas> request, EventPublisher eventPublisher, CancellationToken cancellationToken)
        {
            // Any failure here, including a record that doesn't exist, is treated as "not yet
            // created", and its errors are discarded.
            var result = await RepositorioDispositivoControlandoSilvicultura.Obter(bus, request.Solicitante,
                                                                                   request.IdentidadeDispositivo,
                                                                                   IdentidadeTipoControlador, cancellationToken).NoSync();
            if (!result.TryGetValue(out var dispositivo, out _))
            {
                // The applying-device record must be obtained or initialized before the
                // controlling one is created; its value isn't used, only whether the call
                // succeeded, and its errors become the handler's result.
                var resultAplicando = await RepositorioDispositivoAplicandoSilvicultura.ObterOuInicializar(bus, request.Solicitante, request.IdentidadeDispositivo,
                                                                                                           cancellationToken).NoSync();
                if (!resultAplicando.TryGetValue(out _, out var errosAplicando))
                    return errosAplicando;

                // A new record is created with this handler's controller type and an initial value
                // of decimal 1 given through MetrosSecao.
                result = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(bus, request.Solicitante, request.IdentidadeDispositivo,
                                                                                                IdentidadeTipoControlador,
                                                                                                1M.MetrosSecao(), cancellationToken).NoSync();
                if (!result.TryGetValue(out dispositivo, out var errors))
                    return errors;
            }

            // The check always runs. Configurar runs only when the check fails and the request
            // sets Reconfigurar; without that flag the handler goes on with configurado false.
            var configurado = await ChecarConfiguracao(request.Solicitante, dispositivo, cancellationToken).NoSync();
            if (!configurado && request.Reconfigurar)
            {
                configurado = await Configurar(request.Solicitante, dispositivo, cancellationToken).NoSync();
                if (!configurado)
                    return AvisosMarcadorDeCovas.ConfiguracaoIncorreta;

                // Configurar changes the device only in memory, so the record is saved here, and
                // only after it succeeds.
                await RepositorioDispositivoControlandoSilvicultura.Alterar(bus, request.Solicitante, dispositivo, cancellationToken).NoSync();
            }

            // Unless reconfiguring failed, the controller starts whether or not the check passed. The
            // configured flag is handed to the service so it can act on it. The specific
            // controller is built from the type stored on the device's identity, not from the
            // constant of this handler.
            var evento =
                await servicoControlador.Inicializar(request.Solicitante,
                    dispositivo,
                    request.SessaoDoDispositivo,
                    fabricaControladorEspecifico.Criar(dispositivo.Identidade.IdentidadeTipoControlador),
                    100.Milissegundos(),
                    configurado, habilitarIncremento:
                    true, habilitarEscrita: true, periodicidadeMaximaParaGravacaoEmCicloDeTrabalho: 10.Minutos(), periodicidadeMaximaParaRepeticaoDeIncremento: 1.Segundos(),considerarDistanciaPrecisaoIncremento: false,  1.Metros() , 0.Milissegundos(), habilitarFrenagem: true, habilitarFrenagemViaSoftware : false, 1f,cancellationToken).NoSync();
            // The adapter maps the service's start event onto the handler's warning type.
            return AdaptadorControlador.CriarAvisosControlador(evento);
        }

        /// <summary>
        /// Returns true only when the position sensor identity is set and resolves as a plain or a
        /// precise position sensor, and every section's ComponenteTeorico0 identity is set and
        /// resolves as a position marker. It stops at the first failure. A device with no sections
        /// passes on the sensor alone.
        /// </summary>
        private async Task<bool> ChecarConfiguracao(IdentidadeDispositivo solicitante, DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlando, CancellationToken cancellationToken)
        {
            if (dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente == null)
                return false;
            // The identity is tried first as a plain position sensor; only if that query fails is
            // it tried as a precise one, so either kind counts as configured.
            if (!(await bus.Send(new ObterSensorPosicao(solicitante,
                                                       dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente, false, false),
                                cancellationToken).NoSync()).TryGetValue(out _, out _))
            {
                if (!(await bus.Send(new ObterSensorPosicaoPreciso(solicitante,
                                                                  dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente,false,false),
                                    cancellationToken).NoSync()).TryGetValue(out _, out _))
                    return false;
            }

            // Each section needs its own marker. For example, with three sections where the second
            // has no identity, the method returns false before querying the third.
            foreach (var controladorSecao in dispositivoControlando.Secoes)
            {
                if (controladorSecao.ComponenteTeorico0.IdentidadeComponente == null)
                    return false;

                if (!(await bus.Send(
                                     new ObterMarcadorDePosicao(solicitante, controladorSecao.ComponenteTeorico0.IdentidadeComponente, false, false),
                                     cancellationToken).NoSync()).TryGetValue(out _, out _))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Fills in the sensor and marker identities on the device object and returns whether both
        /// steps succeeded, without saving anything. The sensor is assigned before the markers are
        /// checked, so a false result can still leave the sensor identity changed.
        /// </summary>
        private async Task<bool> Configurar(IdentidadeDispositivo solicitante, DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlando, CancellationToken cancellationToken)
        {
            // The microcontroller found from the device's electronic identity scopes the
            // precise-sensor and marker queries below.
            var identidadeMicrocontrolador = await ServicoSessaoDeTrabalho.ObterMicrocontrolador(bus, solicitante, dispositivoControlando.IdentidadeEletronica, cancellationToken)
                                                                           .NoSync();

            var result = await
                bus.Send(new ObterTodosSensoresPosicaoPreciso(solicitante, identidadeMicrocontrolador), cancellationToken).NoSync();
            // Precise position sensors are preferred. A failed query or an empty list falls back
            // to plain position sensors, which are queried with a null microcontroller instead of
            // the one above.
            if (!result.TryGetValue(out var sensores, out _) || sensores.Length == 0)
            {
                var result2 = await bus.Send(new ObterTodosSensoresPosicao(solicitante, null),
                                        cancellationToken).NoSync();
                if (!result2.TryGetValue(out var sensores2, out _) || sensores2.Length == 0)
                    return false;

                // When several sensors come back, the first one returned is used.
                dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = sensores2[0].Identidade;
            }
            else
                dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = sensores[0].Identidade;

            var resultMarcadores = await bus.Send(new ObterTodosMarcadoresDePosicao(solicitante, identidadeMicrocontrolador),
                                    cancellationToken).NoSync();
            // There must be at least one marker per section. For example, three sections with two
            // markers returns false; three sections with five markers assigns markers 0 to 2 and
            // leaves the rest unused.
            if (!resultMarcadores.TryGetValue(out var marcadores, out _) ||
                marcadores.Length < dispositivoControlando.Secoes.Count)
                return false;

            // Section i gets marker i, in the order the query returned them, so reordering that
            // list changes which marker each section uses.
            for (var linha = 0; linha < dispositivoControlando.Secoes.Count; linha++)
            {
                dispositivoControlando.Secoes[linha].ComponenteTeorico0.IdentidadeComponente = marcadores[linha].Identidade;
            }

            return true;
        }
    }
}
