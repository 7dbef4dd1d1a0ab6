#!/usr/bin/env bash
# Part of the Windows Installer stand-in (see src/Installer.cs): signs a patch file in place by appending
# the line "-----SIGNATURE-----" and the base64 of the DER detached PKCS#7 signature of the file's bytes
# (the content, including its last newline). Installer.GetFileSignatureInformation checks it.
# Usage: sign-patch.sh FILE CERT.pem KEY.pem
set -euo pipefail
if [ $# -ne 3 ]; then
  echo "usage: $0 FILE CERT.pem KEY.pem" >&2
  exit 2
fi
file=$1
# The signed content must end with a newline, so that the marker starts a line of its own.
if [ -s "$file" ] && [ "$(tail -c 1 "$file" | od -An -tx1 | tr -d ' \n')" != 0a ]; then
  echo >> "$file"
fi
signature=$(openssl cms -sign -binary -outform DER -in "$file" -signer "$2" -inkey "$3" | base64 -w0)
printf '%s\n%s\n' '-----SIGNATURE-----' "$signature" >> "$file"
