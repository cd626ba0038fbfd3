#!/bin/sh
# Stand-in for the admin tool that writes the program's settings into the registry (Mono's
# registry, under $MONO_REGISTRY_PATH): RemoveToLock, LogonType and the card table device01.
#   stubs/admintool.sh REMOVETOLOCK [LOGONTYPE [TABLE]]
# TABLE is a plain file of lines "IDm,UserName,DomainName,PIN" (PIN may be empty). It is stored
# encrypted with AES-128-CBC under Program.cryptKey, the IV in front. Without TABLE there is no
# device01.
set -e
src="$(dirname "$0")/../src"
registry="${MONO_REGISTRY_PATH:-$(dirname "$0")/../.run/registry}"
entry=$(sed -n 's/.*REGISTORY_ENTRY = @"\(.*\)";/\1/p' "$src/Misc/Registory.cs" | LC_ALL=C tr 'A-Z\\' 'a-z/')
key=$(sed -n 's/.*cryptKey = new byte\[ \] { \(.*\) };/\1/p' "$src/Program.cs" | sed 's/0x//g; s/[ ,]//g')
dir="$registry/LocalMachine/$entry"
mkdir -p "$dir"
{
    echo "<values>"
    echo "<value name=\"RemoveToLock\" type=\"int\">$1</value>"
    [ -n "$2" ] && echo "<value name=\"LogonType\" type=\"int\">$2</value>"
    if [ -n "$3" ]; then
        openssl rand 16 > "$dir/iv"
        iv=$(od -An -tx1 "$dir/iv" | tr -d ' \n')
        data=$(openssl enc -aes-128-cbc -K "$key" -iv "$iv" -in "$3" | cat "$dir/iv" - | base64 -w0)
        rm "$dir/iv"
        echo "<value name=\"device01\" type=\"bytearray\">$data</value>"
    fi
    echo "</values>"
} > "$dir/values.tmp"
mv "$dir/values.tmp" "$dir/values.xml"
