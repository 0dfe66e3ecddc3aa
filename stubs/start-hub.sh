#!/usr/bin/env bash
# Builds the stand-ins and serves stubs/hub-data on 127.0.0.1:${1:-8765} as the model hub and the
# runtime's release page: the runtime zip holds the engine stand-in (llama-server.exe), and each
# profile's model is a placeholder file of random bytes, made once.
set -eu
cd "$(dirname "$0")"
dotnet build -v q -nologo engine -o engine/bin/out
dotnet build -v q -nologo hub -o hub/bin/out
release=hub-data/ggml-org/llama.cpp/releases/b6500
mkdir -p "$release"
rm -f "$release/llama-b6500-bin-win-cpu-x64.zip"
(cd engine/bin/out && python3 -m zipfile -c "../../../$release/llama-b6500-bin-win-cpu-x64.zip" llama-server.exe)
for model in bartowski/SmolLM2-360M-Instruct-GGUF/SmolLM2-360M-Instruct-Q8_0.gguf Qwen/Qwen3-4B-GGUF/Qwen3-4B-Q4_K_M.gguf \
    Qwen/Qwen3-4B-GGUF/Qwen3-4B-Q8_0.gguf Qwen/Qwen3-8B-GGUF/Qwen3-8B-Q6_K.gguf Qwen/Qwen3-14B-GGUF/Qwen3-14B-Q6_K.gguf \
    Qwen/Qwen3-32B-GGUF/Qwen3-32B-Q4_K_M.gguf Qwen/Qwen3-32B-GGUF/Qwen3-32B-Q6_K.gguf; do
    mkdir -p "hub-data/$(dirname "$model")"
    [ -f "hub-data/$model" ] || head -c 4194304 /dev/urandom > "hub-data/$model"
done
exec mono hub/bin/out/hub.exe hub-data "${1:-8765}"
