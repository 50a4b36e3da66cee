#!/usr/bin/env bash
# Compila las tres partes, el servicio simulado y las pruebas, y corre las pruebas de cada programa
# en Mono, cada una con la configuracion de su programa.
set -e
cd "$(dirname "$0")/.."
dotnet build Validadores.slnx
export MONO_IOMAP=all
for t in ValidadorSYVODEX ValidadorPRISATRO; do
  mono tests/$t.Tests/bin/Debug/net48/xunit.console.exe tests/$t.Tests/bin/Debug/net48/$t.Tests.dll -noappdomain
done
