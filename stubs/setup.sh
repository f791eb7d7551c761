#!/usr/bin/env bash
# Sets up this machine (Debian 12, as root) for building, testing and running Welveno:
# installs the Debian packages it needs, and starts the stand-in for the upload server,
# Debian's openssh-server on 127.0.0.1:22 with the program's default client account
# (CLIENT_NAME / CLIENT_PASSWORD), which FileUploader sends the documents to by SCP.
set -euo pipefail

packages="mono-complete xvfb xauth openssh-server xdg-utils dillo"
if ! dpkg -s $packages >/dev/null 2>&1; then
	apt-get update -q
	DEBIAN_FRONTEND=noninteractive apt-get install -y -q --no-install-recommends $packages
fi

# the upload account, with the password that createDefaults writes for the client
id CLIENT_NAME >/dev/null 2>&1 || useradd --badname -m -s /bin/sh CLIENT_NAME
echo 'CLIENT_NAME:CLIENT_PASSWORD' | chpasswd

# sshd on this machine only, with password login
mkdir -p /run/sshd
ssh-keygen -A >/dev/null
printf 'ListenAddress 127.0.0.1\nPasswordAuthentication yes\n' > /etc/ssh/sshd_config.d/welveno.conf
pgrep -x sshd >/dev/null || /usr/sbin/sshd
